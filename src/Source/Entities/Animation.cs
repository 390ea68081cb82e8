/*
 * Plain data classes for animations: an Animation lists frame entries, each naming a frame by ID
 * and giving it a duration. ColRect holds a valued rectangle, its color and a string property bag
 * that also stores the hurt-box flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RetroAnimator.Entities
{
    public class Animation
    {
        public List<AnimationFrameData> FrameData = new List<AnimationFrameData>();

        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }

    public class AnimationFrameData
    {
        public string FrameID;
        public int Duration;

        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }

    public class ColRect
    {
        public int Value;

        public int X;
        public int Y;
        public int Width;
        public int Height;

        /// <summary>
        /// The flag is not serialized as its own field, because it already lives in
        /// Properties["HurtBox"] and round-trips through that dictionary.
        /// </summary>
        [JsonIgnore]
        public bool IsHurtBox
        {
            get
            {
                // A missing key reads as false. The case-sensitive match against bool.TrueString
                // accepts only "True", which is what the setter's ToString writes.
                if (Properties.ContainsKey("HurtBox"))
                    return (Properties["HurtBox"] == bool.TrueString);
                else
                    return false;
            }
            set
            {
                Properties["HurtBox"] = value.ToString();
            }
        }

        public byte ColorR;
        public byte ColorG;
        /// <summary>
        /// New rectangles default to pure blue (0, 0, 255).
        /// </summary>
        public byte ColorB = 255;

        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }
}
