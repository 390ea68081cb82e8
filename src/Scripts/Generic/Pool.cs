/*
 * Reuses instantiated copies of a template component. Callers request objects one at a time during
 * a pass, then call ClosePool, which hides whatever the previous pass used beyond this one and
 * rewinds for the next pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Generic
{
    public class Pool<T> where T : MonoBehaviour
    {
        internal int Count = 0;
        private T Template;
        private Transform Root;
        internal readonly List<T> list = new List<T>();
        private int listOffset = 0;

        /// <summary>
        /// Must run before RequestFromPool, which instantiates from Template under Root.
        /// </summary>
        public void Initialise(T template, Transform root)
        {
            Template = template;
            Root = root;
        }

        /// <summary>
        /// Count becomes the number handed out this pass. Deactivation stops at the first inactive
        /// entry, since later entries were already hidden. If the last pass used 5 and this one 3,
        /// entries 3 and 4 are hidden.
        /// </summary>
        public void ClosePool()
        {
            Count = listOffset;
            while (listOffset < list.Count)
            {
                if (!list[listOffset].gameObject.activeSelf)
                {
                    break;
                }
                list[listOffset].gameObject.SetActive(false);
                listOffset++;
            }
            listOffset = 0;
        }


        /// <summary>
        /// Reuses the next list entry, or instantiates and parents a new one once the list runs
        /// out.
        /// </summary>
        public T RequestFromPool()
        {
            T thisTemplate;
            if (listOffset >= list.Count)
            {
                thisTemplate = GameObject.Instantiate(Template);
                thisTemplate.transform.SetParent(Root, false);
                list.Add(thisTemplate);
            }
            else
            {
                thisTemplate = list[listOffset];
            }
            listOffset++;

            thisTemplate.gameObject.SetActive(true);
            return thisTemplate;
        }

        internal T this[int index]
        {
            get
            {
                return list[index];
            }
        }

        internal int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        /// <summary>
        /// Reorders the siblings under the parent so they match list order.
        /// </summary>
        internal void FixPoolIndexes()
        {
            foreach (T item in list)
            {
                item.transform.SetAsLastSibling();
            }
        }
    }
}
