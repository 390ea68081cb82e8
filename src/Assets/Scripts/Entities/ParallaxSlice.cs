/*
 * Holds the plain settings for one parallax slice: its line, initial offset, three scroll speeds,
 * foreground and cloud flags, and cloud animation speeds. PanelSlice's constructor copies these
 * into its own fields.
 */
namespace Assets.Scripts.Entities
{
    public class ParallaxSlice
    {
        public int SliceLine { get; set; }
        public double InitialOffset { get; set; }
        public double ScrollLeftSpeed { get; set; }
        public double ScrollIdleSpeed { get; set; }
        public double ScrollRightSpeed { get; set; }
        public bool IsForeground { get; set; }
        public bool IsCloud { get; set; }
        public double InitialCloudOffset { get; set; }
        public double CloudAnimLeft { get; set; }
        public double CloudAnimIdle { get; set; }
        public double CloudAnimRight { get; set; }

        public enum SliceTypes
        {
            Parallax,
            Cloud,
            CloudNoAnim
        }
    }
}
