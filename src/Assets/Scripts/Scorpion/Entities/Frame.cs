/*
 * One frame of an animation strip: the image it shows, its timing, handle offset, palette and
 * render flags, and a container of frame events created on first use. OnFrame, HasHitBox and
 * HitBox have private getters, and assigning them converts the value into a FrameEvent added to
 * EventContainer. Image, mask and flash files are found through the container passed in, and Flip
 * keeps the handle consistent with the mirrored image.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Assets.Scripts.ScorpionImage;
using Newtonsoft.Json;

namespace Scorpion.Entities
{
    public class Frame : IAnimationStripFrame
    {
        /// <summary>
        /// Returned by Name whenever Path is blank.
        /// </summary>
        internal static string BlankName = "[ blank ]";

        private FrameEventContainer _eventContainer;

        private bool _hasHitBox;
        private bool _hitBoxSet;
        private Box _hitBox;

        // Used for backwards compatibility as a data converter to event code.
        public string OnFrame
        {
            // Always reads as null, so the value is never kept on the frame itself.
            private get => null;
            set
            {
                // Blank code is ignored; each non-blank assignment appends its own event, so two
                // assignments give two events.
                if (string.IsNullOrWhiteSpace(value)) return;
                this.EventContainer.Events.Add(new FrameEvent()
                {
                    Codeblock = value
                });
            }
        }

        public FrameEventContainer EventContainer
        {
            get
            {
                // Created on first read, so the getter never returns null even after null was
                // assigned.
                return _eventContainer ?? (_eventContainer = new FrameEventContainer());
            }
            set
            {
                _eventContainer = value;
            }
        }

        public int Duration { get; set; }
        public int Multiplexes { get; set; }
        public int PaletteLine { get; set; }
        public int PaletteLineNeo { get; set; }
        public RenderTypes RenderType { get; set; }
        public AnimationStrip.SpriteTypes SpriteType { get; set; }
        public string Path { get; set; }

        public bool HasHitBox
        {
            private get
            {
                return _hasHitBox;
            }
            set
            {
                _hasHitBox = value;
                // An event is added only when the flag is true and a hit box has been assigned;
                // order does not matter because the HitBox setter re-runs this one.
                if (value && _hitBoxSet) EventContainer.Events.Add(new FrameEvent()
                {
                    Box = _hitBox,
                    FrameEventType = FrameEventType.MeleeBox
                });
            }
        }

        public Box HitBox
        {
            private get
            {
                return _hitBox;
            }
            set
            {
                _hitBox = value;
                _hitBoxSet = true;
                // Self-assignment re-runs the HasHitBox setter, so setting the box after the flag
                // still adds the event; each such assignment while the flag is true adds another.
                HasHitBox = HasHitBox;
            }
        }

        public int HandleX { get; set; }
        public int HandleY { get; set; }
        public bool XFlipped { get; set; }
        public bool HighPriority { get; set; }
        public bool ZeroIsTransparent { get; set; }

        public string Name
        {
            get
            {
                if (IsBlank) return BlankName;
                return System.IO.Path.GetFileNameWithoutExtension(Path);
            }
        }

        public void Flip(AnimationStripContainer container)
        {
            // Mirrors the handle around the image's width: HandleX 4 with a 16-pixel image becomes
            // -20, and flipping again gives -(-20) - 16 = 4.
            XFlipped = !XFlipped;
            var width = Functions_Drawing.GetWidthOfPng(ImagePath(container));
            HandleX = (-HandleX - width);
            EventContainer.Flip();
        }

        public string ImagePath(AnimationStripContainer container)
        {
            return container.FindPath(Path);
        }

        public string MaskPath(AnimationStripContainer container)
        {
            var imagePath = ImagePath(container);
            var dir = System.IO.Path.GetDirectoryName(imagePath);
            string imageFileName = System.IO.Path.GetFileNameWithoutExtension(imagePath);
            // Sibling file named after the image with ".mask.png", joined with a backslash.
            return dir + "\\" + imageFileName + ".mask.png";
        }

        public string FlashPath(AnimationStripContainer container)
        {
            var imagePath = ImagePath(container);
            var dir = System.IO.Path.GetDirectoryName(imagePath);
            string imageFileName = System.IO.Path.GetFileNameWithoutExtension(imagePath);
            return dir + "\\" + imageFileName + ".flash.png";
        }

        public IScorpionImage GetDefaultScorpionImage(IAnimationStripContainer container)
        {
            // A blank path gives a 1 by 1 image instead of loading a file.
            if (string.IsNullOrWhiteSpace(Path)) return new ScorpionImageRGB(1, 1);
            return Functions_Drawing.LoadPng(container.GetFullPath(Path));
        }

        public IEnumerable<ScorpionImagePart> GetParts(IAnimationStripContainer container)
        {
            var parts = new List<ScorpionImagePart>();
            parts.Add(new ScorpionImagePart(GetDefaultScorpionImage(container), XFlipped));
            return parts;
        }

        public IAnimationStripFrame CopyFrame()
        {
            return this.JSONClone();
        }

        public int FlipOnX(int handleX, int width)
        {
            return handleX;
        }

        public bool IsBlank => string.IsNullOrWhiteSpace(Path);
    }
}
