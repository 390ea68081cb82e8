/*
 * Gives a container's named string properties as a dictionary keyed by name.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface IRetroAnimatorPropertyContainer
    {
        Dictionary<string, string> Properties { get; }
    }
}
