using System.Collections.Generic;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface IAnimationStripContainer
    {
        IEnumerable<IAnimationStripFrame> Frames { get; }
        List<string> Images { get; }
    }
}
