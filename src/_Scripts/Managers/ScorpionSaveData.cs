/*
 * Holds saved string values by key; Repair changes nothing and always reports false.
 */
using System.Collections.Generic;
using Scorpion.Entities;

public class ScorpionSaveData : IRepairable
{
    public Dictionary<string, string> Values = new Dictionary<string, string>();

    public bool Repair(IContainerBase ContainerBase)
    {
        return false;
    }
}
