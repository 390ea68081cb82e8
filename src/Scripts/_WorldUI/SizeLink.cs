/*
 * Copies Parent's sizeDelta x onto RT while keeping RT's height. This runs on enable and whenever
 * this RectTransform's dimensions change, including in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class SizeLink : MonoBehaviour
{
    public RectTransform Parent;
    public RectTransform RT;

    private void OnEnable()
    {
        UpdateWidth();
    }

    private void OnRectTransformDimensionsChange()
    {
        UpdateWidth();
    }

    private void UpdateWidth()
    {
        RT.sizeDelta = new Vector2(Parent.sizeDelta.x, RT.sizeDelta.y);
    }
}
