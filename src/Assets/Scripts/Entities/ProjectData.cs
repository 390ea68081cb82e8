namespace Scorpion.Entities
{
    public class Project : IRepairable
    {
        public bool Repair(IContainerBase ContainerBase)
        {
            return false;
        }
    }
}
