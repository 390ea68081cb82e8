/*
 * Lets a container pick a palette line per compiler and tile, with null meaning none.
 */
using Assets.Scripts.Compiler;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface IHasPaletteLines
    {
        int? GetPaletteLine(Compilers compiler, int tilex = 0, int tiley = 0);
    }
}
