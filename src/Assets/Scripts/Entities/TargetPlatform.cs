/*
 * Describes one target platform: its description, parent platform name, compiler, feature list and
 * emulator script.
 */
using System.Collections.Generic;
using Assets.Scripts.Compiler;

namespace Scorpion.Entities
{
    public class TargetPlatform : IRepairable
    {
        public string Description;
        public string ParentPlatform;
        public Compilers Compiler;
        public List<TargetPlatformFeatures> Features = new List<TargetPlatformFeatures>();
        public string EmulatorJS;

        /// <summary>
        /// Repair returns false for every container and leaves the object as it is.
        /// </summary>
        public bool Repair(IContainerBase ContainerBase)
        {
            return false;
        }
    }
}
