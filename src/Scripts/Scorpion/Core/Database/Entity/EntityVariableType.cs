/*
 * Describes a named entity variable at a byte offset with a given width. The constructor prints a
 * warning when the offset isn't a multiple of that width's byte size.
 */
using Scorpion.Entities;
using UnityEngine;

public class EntityVariableType
{
    public string Name;
    public string Description;
    public int Offset;
    public ExpansionModes ExpansionMode;
    public EntityVariableType(string name, string description, int offset, ExpansionModes expansionMode = ExpansionModes.Word)
    {
        Name = name; Description = description; Offset = offset; ExpansionMode = expansionMode;
        if (Offset % Functions.ToByteSize(expansionMode) != 0) MonoBehaviour.print("Aligment issue with " + name);
    }
}
