/*
 * Generic singleton base for the editor's screen view models. On enable, it subscribes its
 * ResetView to Manager's refresh event and hands itself to every Binder_Base beneath it, including
 * inactive ones. Binders then call the string-keyed Get/Set/Do members. The defaults here throw
 * for unknown parameters, except SetValue, which does nothing.
 */
using Assets.Scripts;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public abstract class ManagerBase<T> : Singleton<T>, IViewModel where T : MonoBehaviour
{
    public Toggle Toggle;
    public abstract void ResetView();
    internal void RefreshGroup(List<Binder_Base> objs)
    {
        foreach (var item in objs)
        {
            item.RefreshUI();
        }
    }
    /// <summary>
    /// Filters the dictionary's values by key, finds the container's position among the matches,
    /// and moves it by delta with wraparound. The new key is then recovered by searching for the
    /// matching value.
    /// </summary>
    internal string WrapSelection<K>(K container, SortedDictionary<string, K> dictionary, int delta, string filter = null) where K : class
    {
        if (dictionary.Count == 0) return null;
        List<K> matches = new List<K>();
        foreach (var item in dictionary)
        {
            if (Functions.MatchesFilter(item.Key, filter))
            {
                matches.Add(item.Value);
            }
        }
        if (matches.Count == 0) return null;
        // With nothing selected, the key of the first match is returned, whatever the delta.
        if (container == null) return dictionary.FirstOrDefault(p => p.Value == matches[0]).Key;
        int offset = matches.IndexOf(container) + delta;
        // The formula handles any negative offset. For example, with 3 matches, index 0 and delta
        // -1, the offset is ((-1 % 3) + 3) % 3 = 2. Going the other way, index 2 plus 1 gives 3,
        // and 3 - 3 = 0.
        if (offset < 0) offset = (offset % matches.Count + matches.Count) % matches.Count;
        else if (offset >= matches.Count) offset -= matches.Count;
        // The == operator on a class-constrained type parameter compares references, so the key
        // found is the one whose value is that exact object.
        return dictionary.FirstOrDefault(p => p.Value == matches[offset]).Key;
    }
    internal void Open()
    {
        if (Toggle) Toggle.isOn = true;
    }

    public virtual void OnEnable()
    {
        Manager.Instance.OnRefresh.AddListener(ResetView);
        foreach (var item in GetComponentsInChildren<Binder_Base>(true))
        {
            item.ViewModel = this;
        }
        ResetView();
    }

    public virtual void OnDisable()
    {
        // The check skips unsubscribing when Manager has already been destroyed, for instance
        // during shutdown.
        if (Manager.Instance) Manager.Instance.OnRefresh.RemoveListener(ResetView);
    }
    /// <summary>
    /// Refreshes every binder in the scene, not only this screen's. Canvas.ForceUpdateCanvases runs
    /// before the AutofixLayout passes so those layouts see current sizes.
    /// </summary>
    public void RefreshUI()
    {
        foreach (var item in FindObjectsOfType<Binder_Base>())
        {
            item.RefreshUI();
        }
        var layouts = FindObjectsOfType<AutofixLayout>();
        if (layouts.Count() == 0) return;
        Canvas.ForceUpdateCanvases();
        foreach (var item in layouts)
        {
            item.RefreshUI();
        }
    }
    public virtual string GetValue(string parameter)
    {
        throw new SimpleException($"Unknown parameter: {parameter}");
    }
    public virtual Rect GetRectangle(string parameter)
    {
        throw new SimpleException($"Unknown parameter: {parameter}");
    }
    public virtual void SetRectangle(string parameter, Rect value)
    {
        throw new SimpleException($"Unknown parameter: {parameter}");
    }
    public virtual void SetValue(string parameter, string value)
    {
    }

    public virtual void DoAction(string parameter)
    {
        throw new SimpleException($"Unknown action: {parameter}");
    }

    public virtual Vector2Int GetVector2(string parameter)
    {
        throw new SimpleException($"Unknown parameter: {parameter}");
    }

    public virtual void SetVector2(string parameter, Vector2Int value)
    {
        throw new SimpleException($"Unknown parameter: {parameter}");
    }
}
