/*
 * Holds per-font settings: a monospace flag, plus a line height and space width that are each 8 by
 * default.
 */
namespace Assets.Scripts.Entities
{
    public class Project_FontMetaData
    {
        public bool IsMonoSpaced;
        public int LineHeight = 8;
        public int SpaceWidth = 8;
    }
}
