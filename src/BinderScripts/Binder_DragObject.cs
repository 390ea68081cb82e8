/*
 * Moves a UI object by pixel drags and saves where it ends up in the bound vector. BeginDrag
 * records the start position, Drag offsets from it on the enabled axes, EndDrag writes the result,
 * and RefreshUI moves the object back to the bound vector.
 */
using UnityEngine;

public class Binder_DragObject : Assets.Scripts.Generic.PixelDraggable
{
    /// <summary>
    /// Y is negated in both directions, so a local Y of -5 reads as 5.
    /// </summary>
    Vector2Int Vector
    {
        get => new Vector2Int(Mathf.RoundToInt(transform.localPosition.x), Mathf.RoundToInt(-transform.localPosition.y));
        set => transform.localPosition = new Vector3(value.x, -value.y);
    }

    Vector2Int _originalPosition;
    public Assets.Scripts.IZoomableManager IZoomManager;

    public void Awake()
    {
        IZoomManager = GetComponentInParent<Assets.Scripts.IZoomableManager>();
    }

    public override int ZoomScale
    {
        get
        {
            if (IZoomManager == null)
                return 1;
            return IZoomManager.ZoomScale;
        }
    }

    public bool DragOnX = true;
    public bool DragOnY = true;

    public override void BeginDrag()
    {
        _originalPosition = Vector;
    }

    public override void Drag(int x, int y)
    {
        // The drag's y is subtracted because this vector's Y axis is flipped.
        Vector = new Vector2Int(
            DragOnX ? (_originalPosition.x + x) : _originalPosition.x,
            DragOnY ? (_originalPosition.y - y) : _originalPosition.y);
    }

    public override void EndDrag()
    {
        if (DragOnX || DragOnY)
            BoundVector = Vector;
    }

    public override void RefreshUI()
    {
        Vector = BoundVector;
    }
}
