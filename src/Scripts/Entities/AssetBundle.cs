/*
 * Holds one palette image path; Repair changes nothing and returns false.
 */
using Scorpion.Entities;

namespace Assets.Scripts.Entities
{
    
    public class AssetBundle:IRepairable
    {
        public string PaletteImagePath;

        public bool Repair(IContainerBase ContainerBase)
        {
            return false;
        }
    }
}
