namespace Scorpion.Entities
{
    public class TargetPlatform : IRepairable
    {
        public bool Repair(IContainerBase ContainerBase)
        {
            return false;
        }
    }
}
