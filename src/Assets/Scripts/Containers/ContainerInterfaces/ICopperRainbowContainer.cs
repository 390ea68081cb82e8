/*
 * Defines a container for a copper rainbow file: its path and extension, and its first and minimum
 * copper values, where only the first can be set.
 */
namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface ICopperRainbowContainer
    {
        string Extension { get; }
        string FilePath { get; }
        int FirstCopper { get; set; }
        int MinimumCopper { get; }
    }
}
