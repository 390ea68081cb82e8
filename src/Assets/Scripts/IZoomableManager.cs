/*
 * Implemented by managers that give an integer zoom scale.
 */
namespace Assets.Scripts
{
    public interface IZoomableManager
    {
        int ZoomScale { get; }
    }
}
