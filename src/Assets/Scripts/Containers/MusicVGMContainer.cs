/*
 * Holds binary music files with the "xgm" extension as a music container.
 */
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.VM;

namespace Assets.Scripts.Containers
{
    public class MusicVGMContainer : ContainerBaseBinary, IMusicContainer
    {
        public override string Extension => "xgm";
    }
}
