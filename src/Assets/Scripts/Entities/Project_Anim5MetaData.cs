/*
 * Per-project settings for Anim5, which hold only a frame skip count.
 */
namespace Scorpion.Entities
{
    public class Project_Anim5MetaData
    {
        public int FrameSkip;
    }
}
