/*
 * Defines a tileset object by its name, tile ID and icon bitmap.
 */
using System.Drawing;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface ITilesetObject
    {
        string Name { get; }
        int TileID { get; }
        Bitmap IconImage { get; }
    }
}
