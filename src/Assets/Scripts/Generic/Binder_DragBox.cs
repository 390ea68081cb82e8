/*
 * Draggable box whose RectTransform position and size mirror a bound rectangle. During a drag the
 * transform moves live from the position saved at drag start. Only EndDrag writes the final
 * rectangle to the view model, and RefreshUI pulls it back. Zoom comes from the nearest parent
 * IZoomableManager, found in Awake.
 */
using System.Drawing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class Binder_DragBox : Assets.Scripts.Generic.PixelDraggable
{
    public RectTransform RectTransform;

    private Rect _originalPosition;

    Assets.Scripts.IZoomableManager zoomableManager;

    public override int ZoomScale
    {
        get
        {
            return zoomableManager.ZoomScale;
        }
    }

    public void Awake()
    {
        zoomableManager = GetComponentInParent<Assets.Scripts.IZoomableManager>();
    }

    /// <summary>
    /// Rect y grows downward while local y grows upward, so y is negated both ways; values are
    /// rounded to whole pixels on read.
    /// </summary>
    internal Rect Rectangle
    {
        get => new Rect(
            Mathf.RoundToInt(RectTransform.localPosition.x),
            Mathf.RoundToInt(-RectTransform.localPosition.y), 
            Mathf.RoundToInt(RectTransform.sizeDelta.x),
            Mathf.RoundToInt(RectTransform.sizeDelta.y));
        set
        {
            RectTransform.localPosition = new Vector3(value.x, -value.y);
            RectTransform.sizeDelta = new Vector2(value.width, value.height);
        }
    }
    
    public override void BeginDrag()
    {
        _originalPosition = Rectangle;
    }

    /// <summary>
    /// Subtracting y from the Rect's y raises local y by y, so a drag of (3, 2) moves the box 3
    /// right and 2 up in local units.
    /// </summary>
    public override void Drag(int x, int y)
    {
        Rectangle = new Rect(_originalPosition.x + x, _originalPosition.y - y, _originalPosition.width, _originalPosition.height);
    }

    public override void EndDrag()
    {
        BoundRectangle = Rectangle;
    }

    public override void RefreshUI()
    {
        Rectangle = BoundRectangle;
    }
}
