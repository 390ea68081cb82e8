/*
 * Resize handle for a Binder_DragBox: it shares the box's zoom, changes only the box's size while
 * dragging and stores the result on EndDrag.
 */
using System.Drawing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class Binder_DragBox_Handle : Assets.Scripts.Generic.PixelDraggable
{
    public Binder_DragBox Binder_DragBox;

    private Rect _originalPosition;

    public override int ZoomScale
    {
        get
        {
            return Binder_DragBox.ZoomScale;
        }
    }

    public override void BeginDrag()
    {
        _originalPosition = Binder_DragBox.Rectangle;
    }

    public override void Drag(int x, int y)
    {
        // Width grows by x and height by -y from the size at drag start, each clamped to at least
        // 1: width 10 with x = -15 gives 1.
        Binder_DragBox.Rectangle = new Rect(_originalPosition.x, _originalPosition.y, Mathf.Max(_originalPosition.width + x,1), Mathf.Max(_originalPosition.height - y,1));
    }

    public override void EndDrag()
    {
        Binder_DragBox.BoundRectangle = Binder_DragBox.Rectangle;
    }

    public override void RefreshUI()
    {
    }
}
