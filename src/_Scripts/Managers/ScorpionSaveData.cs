using Scorpion.Entities;

public class ScorpionSaveData : IRepairable
{
    public bool Repair(IContainerBase ContainerBase)
    {
        return false;
    }
}
