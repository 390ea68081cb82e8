/*
 * An integer rectangle of position and size that can be converted to a Unity Rect.
 */
using UnityEngine;

namespace Scorpion.Entities
{
    public struct Box {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public Box(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect ToRectangle()
        {
            return new Rect(X, Y, Width, Height);
        }
    }
}
