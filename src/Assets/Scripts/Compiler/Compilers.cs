/*
 * The compilers a project can target, along with none and All.
 */
namespace Assets.Scripts.Compiler
{
    public enum Compilers
    {
        none,
        amiga,
        megadrive,
        neogeo,
        atari,
        All
    }
}
