/*
 * Forces an immediate layout rebuild of this object's RectTransform whenever RefreshUI is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutofixLayout : MonoBehaviour
{
    public void RefreshUI()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }
}
