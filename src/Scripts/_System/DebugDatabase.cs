/*
 * Collects debug information for compiled code. It holds constants and variables with their memory
 * offsets, and line records that map code block lines to offsets. It also keeps id-to-name tables
 * for levels, music, panels, actors, sounds, animations and blocks. The constructor gives id 0 a
 * placeholder in every table except Animations. AddLine appends a record and returns that same
 * object, so callers can still change it.
 */
using System.Collections.Generic;

public class DebugDatabaseVariable
{
    public string CodeBlock;
    public string Name;
    public string DefaultValue;
    public int Index;
    public int MemoryOffset;
}
public class DebugDatabaseLineData
{
    public string CodeBlock;
    public int CodeBlockLine;
    public int MemoryOffset;
    public string Description;
}
public class DebugDatabase
{
    public DebugDatabase()
    {
        // Field initializers run before the constructor body, so these dictionaries already exist
        // here. Because key 0 is now taken, a later Add with key 0 would throw rather than
        // overwrite.
        Levels[0] = "No level loaded";
        Music[0] = "No music loaded";
        Panels[0] = "No panels displayed";
        Actors[0] = "Destroyed actor";
        Sounds[0] = "No sound played";
        Blocks[0] = "Destroyed block";
    }
    public List<DebugDatabaseVariable> Constants = new List<DebugDatabaseVariable>();
    public List<DebugDatabaseVariable> Variables = new List<DebugDatabaseVariable>();
    public List<DebugDatabaseLineData> Lines = new List<DebugDatabaseLineData>();
    public Dictionary<int, string> Levels = new Dictionary<int, string>();
    public Dictionary<int, string> Music = new Dictionary<int, string>();
    public Dictionary<int, string> Panels = new Dictionary<int, string>();
    public Dictionary<int, string> Actors = new Dictionary<int, string>();
    public Dictionary<int, string> Sounds = new Dictionary<int, string>();
    public Dictionary<int, string> Animations = new Dictionary<int, string>();
    public Dictionary<int, string> Blocks = new Dictionary<int, string>();
    public DebugDatabaseLineData AddLine(string CodeBlockId, int CodeBlockLine, int MemoryOffset, string Description)
    {
        var line = new DebugDatabaseLineData()
        {
            CodeBlock = CodeBlockId,
            CodeBlockLine = CodeBlockLine,
            MemoryOffset = MemoryOffset,
            Description = Description
        };
        Lines.Add(line);
        return line;
    }
}
