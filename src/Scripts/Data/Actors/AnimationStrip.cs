/*
 * Describes one animation strip: behaviour switches applied while it plays, a loop frame, a finish
 * action, a linked map name and the list of Frame entries. Several write-only properties store
 * nothing on the strip. Instead, they push their value into every frame currently in Frames,
 * either directly or through RenderType. Repair reports no change.
 */
using System.Collections.Generic;
using Assets.Scripts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Scorpion.Entities
{
    public class AnimationStrip : IRepairable
    {
        public bool PreventAttack;
        public bool PreventMovement;
        public bool PreventCollision;
        public bool PreventJump;
        public bool IsSynchronised;
        public bool HideChildren;
        public int LoopFrame;
        public string OnFinish;
        public bool? AutoFlip;

        private string _linkedMap;

        /// <summary>
        /// Every assignment is normalised through FixSymbol, and its change flag is discarded.
        /// </summary>
        public string LinkedMap
        {
            get => _linkedMap;
            set
            {
                var dummyResult = false;
                _linkedMap = Functions.FixSymbol(value, ref dummyResult);
            }
        }

        /// <summary>
        /// Only true has an effect: it assigns RenderType, which then rewrites every current frame.
        /// </summary>
        public bool OnlySprite
        {
            private get => false;
            set
            {
                if (value) RenderType = RenderTypes.OnlySprite;
            }
        }

        public bool AutoSprite
        {
            private get => false;
            set
            {
                if (value) RenderType = RenderTypes.AutoSprite;
            }
        }

        /// <summary>
        /// Applies only to frames present at assignment time, so Frames must be filled first; on an
        /// empty list nothing is kept.
        /// </summary>
        public int Multiplexes
        {
            private get => 0;
            set
            {
                foreach (var item in Frames)
                    item.Multiplexes = value;
            }
        }

        public SpriteTypes SpriteType
        {
            private get => SpriteTypes.Attached_16colors;
            set
            {
                foreach (var item in Frames)
                    item.SpriteType = value;
            }
        }

        public string AnimationTag;

        /// <summary>
        /// Serialised by name through StringEnumConverter, and each InlineDocument text describes
        /// that channel layout.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum SpriteTypes
        {
            [InlineDocument("Attached 16 colors. Minimum two channels per sprite.")] Attached_16colors = 0,
            [InlineDocument("4 Colors (Channel 7+8, uses 1-6 if needed). Back sprites.")] Channel_8_to_1 = 1,
            [InlineDocument("4 Colors (Channel 5+6, uses 1-4 if needed). Back-middle sprites.")] Channel_6_to_1 = 2,
            [InlineDocument("4 Colors (Channel 3+4, uses 1-2 if needed). Front-middle sprites.")] Channel_4_to_1 = 3,
            [InlineDocument("4 Colors (Channel 1+2 only). Front sprites, if in BG all sprites will be in BG.")] Channel_2_to_1 = 4
        }

        /// <summary>
        /// Target of the setter-only properties above; frames added later do not receive values set
        /// earlier.
        /// </summary>
        public List<Frame> Frames = new List<Frame>();
        public bool Streamed = true;

        public RenderTypes RenderType
        {
            private get => RenderTypes.Normal;
            set
            {
                foreach (var item in Frames)
                    item.RenderType = value;
            }
        }

        /// <summary>
        /// There is nothing to upgrade here, so it always reports no change.
        /// </summary>
        public bool Repair(IContainerBase ContainerBase)
        {
            return false;
        }
    }
}
