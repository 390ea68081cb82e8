namespace Assets.Scripts
{
    public interface IZoomableManager
    {
    }
}
