/*
 * Turns Unity drag events into whole-pixel offsets for zoomed editors. Pointer movement is divided
 * by ZoomScale, summed from the start of the drag, and passed to subclasses as a cumulative
 * integer offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace Assets.Scripts.Generic
{
    public abstract class PixelDraggable : Binder_Base, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private Vector2 _dragDelta = Vector2.zero;

        public abstract int ZoomScale { get; }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragDelta = Vector2.zero;
            BeginDrag();
        }

        public void OnDrag(PointerEventData eventData)
        {
            // With ZoomScale 4, two moves of 3 give totals 0.75 and 1.5, so Drag receives 0 and
            // then 1. The cast truncates toward zero.
            _dragDelta += (eventData.delta / ZoomScale);
            Drag((int)_dragDelta.x, (int)_dragDelta.y);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            EndDrag();
        }


        public abstract void BeginDrag();
        public abstract void Drag(int x, int y);
        public abstract void EndDrag();
    }
}
