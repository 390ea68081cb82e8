/*
 * Adapts one RetroAnimator frame to the animation strip frame interface. It joins the strip's
 * per-frame data (duration, properties, stored events) with the frame source shared through the
 * project (sprites and named collision rects). Handles and images are derived from the sprites,
 * and mirrored when the frame belongs to the flipped strip. The event container is built lazily,
 * with box events paired by position to the collision rects. SaveEventContainer writes edits back
 * to both stores in unflipped coordinates.
 */
using BigGustave;
using Newtonsoft.Json;
using Assets;
using Assets.Scripts;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Entities;
using Assets.Scripts.Compiler;
using UnityEngine;
using Assets.Scripts.ScorpionImage;
using RetroAnimator.Entities;
using Assets.Scripts.Containers.ContainerInterfaces;
using Scorpion.Entities;
using Sprite = RetroAnimator.Entities.Sprite;
using System;


namespace Assets.Scripts.Containers
{
    public class RetroAnimatorFrameContainer : IAnimationStripFrame, IRetroAnimatorPropertyContainer
    {
        private RetroAnimator.Entities.AnimationFrameData frameData;
        private RetroAnimator.Entities.Frame frameSource;
        /// <summary>
        /// The owning strip, used when HandleX composes the frame image.
        /// </summary>
        private RetroAnimatorStripContainer container;

        public RetroAnimatorFrameContainer(RetroAnimator.Entities.AnimationFrameData frameData, RetroAnimator.Entities.Frame frameSource, bool xFlipped, RetroAnimatorStripContainer container)
        {
            this.frameData = frameData;
            this.frameSource = frameSource;
            XFlipped = xFlipped;
            this.container = container;

            // Reading EventContainer here builds the cache at once, and it is mirrored so a
            // flipped view edits mirrored boxes.
            if (xFlipped)
            {
                EventContainer.Flip();
            }
        }


        public bool XFlipped { get; set; }
        public int HandleX
        {
            get
            {
                // A frame with no sprites reports 0, which keeps int.MaxValue from leaking out of
                // the minimum search.
                if (IsBlank) return 0;

                int min = int.MaxValue;
                foreach (Sprite sprite in frameSource.Sprites)
                {
                    min = Math.Min(min, sprite.HandleX);
                }

                // Mirrors the left edge across the composed image, e.g. min -8 with an image 17
                // wide gives 8 - 17 + 1 = -8.
                if (XFlipped)
                {
                    IScorpionImage image = GetDefaultScorpionImage(container);
                    return -min - image.Width + 1;
                }

                return min;
            }
            // Assignments are discarded; the handle is always recomputed from the sprites.
            set { }
        }
        public int HandleY
        {
            get
            {
                if (IsBlank) return 0;
                
                int min = int.MaxValue;
                foreach (Sprite sprite in frameSource.Sprites)
                {
                    min = Math.Min(min, sprite.HandleY);
                }
                return min;
            }
            set { }
        }
        /// <summary>
        /// Duration comes from the frame data; writes are discarded.
        /// </summary>
        public int Duration { get { return frameData.Duration; } set { } }
        /// <summary>
        /// These settings live as strings in the frame data's Properties dictionary, read and
        /// written through the property helper extensions.
        /// </summary>
        public int Multiplexes { get { return this.GetIntProperty("Multiplexes"); } set { this.SetIntProperty("Multiplexes", value); } }
        public int PaletteLine { get { return this.GetIntProperty("PaletteLine"); } set { this.SetIntProperty("PaletteLine", value); } }
        public int PaletteLineNeo { get { return this.GetIntProperty("PaletteLineNeo"); } set { this.SetIntProperty("PaletteLineNeo", value); } }

        /// <summary>
        /// The second argument is the value returned while the key is absent.
        /// </summary>
        public RenderTypes RenderType { get { return this.GetEnumProperty("RenderType", RenderTypes.RetroAnimatorFast); } set { this.SetEnumProperty("RenderType", value); } }
        public bool HighPriority { get { return this.GetBoolProperty("HighPriority", false); } set { this.SetBoolProperty("HighPriority", value); } }
        public Scorpion.Entities.AnimationStrip.SpriteTypes SpriteType { get { return this.GetEnumProperty("SpriteType", Scorpion.Entities.AnimationStrip.SpriteTypes.Attached_16colors); } set { this.SetEnumProperty("SpriteType", value); } }
        public bool ZeroIsTransparent { get { return this.GetBoolProperty("ZeroIsTransparent", false); } set { this.SetBoolProperty("ZeroIsTransparent", value); } }
        
        public string Name { get { return frameData.FrameID; } }
        public bool IsBlank { get { return frameSource.Sprites.Count == 0; } }
        
        public Dictionary<string, string> Properties { get { return frameData.Properties; } }

        /// <summary>
        /// Null until EventContainer is first read; it then holds the merged events for this
        /// wrapper's lifetime.
        /// </summary>
        FrameEventContainer _events = null;
        public FrameEventContainer EventContainer
        {
            get
            {
                if (_events == null)
                {
                    _events = frameData.GetEvents();
                    // The rects are copied to a list so they can be addressed by position; the
                    // pairing follows the dictionary's enumeration order.
                    List<KeyValuePair<string, ColRect>> colRects = frameSource.ColRects.ToList();
                    int i = 0;
                    // The i-th box event takes the i-th rect's tag, type, colour and bounds; box
                    // events beyond the rect count stay as stored.
                    foreach (FrameEvent ev in _events.Events.Where(p => p.FrameEventType.IsBox()))
                    {
                        if (i < frameSource.ColRects.Count)
                        {
                            syncroniseMeleeBox(colRects[i].Value, colRects[i].Key, ev);
                        }
                        i++;
                    }
                    // Rects left without a box event get a new event appended, so every rect
                    // appears in the editor.
                    for (;i < frameSource.ColRects.Count; i++)
                    {
                        FrameEvent ev = new FrameEvent();
                        syncroniseMeleeBox(colRects[i].Value, colRects[i].Key, ev);
                        _events.Events.Add(ev);
                    }
                }

                return _events;
            }
        }
        private static void syncroniseMeleeBox(ColRect colRect, string tag, FrameEvent syncEvent)
        {
            syncEvent.Tag = tag;
            // A rect marked as a hurt box becomes a HurtBox event and any other rect becomes a
            // MeleeBox.
            syncEvent.FrameEventType = colRect.IsHurtBox ? FrameEventType.HurtBox : FrameEventType.MeleeBox;
            syncEvent.ColorR = colRect.ColorR;
            syncEvent.ColorG = colRect.ColorG;
            syncEvent.ColorB = colRect.ColorB;
            syncEvent.Box = new Scorpion.Entities.Box()
            {
                Width = colRect.Width,
                Height = colRect.Height,
                X = colRect.X,
                Y = colRect.Y,
            };
        }
        /// <summary>
        /// Copies an edited box event back onto its rect; the tag is not copied here because
        /// SaveEventContainer re-keys the dictionary instead.
        /// </summary>
        private static void syncroniseMeleeBox(FrameEvent syncEvent, ColRect colRect)
        {
            colRect.X = syncEvent.Box.X;
            colRect.Y = syncEvent.Box.Y;
            colRect.Width = syncEvent.Box.Width;
            colRect.Height = syncEvent.Box.Height;
            colRect.ColorR = syncEvent.ColorR;
            colRect.ColorG = syncEvent.ColorG;
            colRect.ColorB = syncEvent.ColorB;
            colRect.IsHurtBox = syncEvent.FrameEventType == FrameEventType.HurtBox;
        }
        internal void SaveEventContainer()
        {
            // Events are unflipped before storing so the data always holds unflipped coordinates,
            // then re-flipped so the cached container keeps the view's orientation.
            if (XFlipped)
            {
                EventContainer.Flip();
            }
            frameData.SetEvents(EventContainer);
            int i = 0;
            List<KeyValuePair<string, ColRect>> colRects = frameSource.ColRects.ToList();
            foreach (FrameEvent ev in EventContainer.Events.Where(p => p.FrameEventType.IsBox()))
            {
                if (i < frameSource.ColRects.Count)
                {
                    syncroniseMeleeBox(ev, colRects[i].Value);
                    // Removing the old key and storing under the event's tag renames the rect when
                    // its tag was edited; if two events share a tag, the later one overwrites the
                    // earlier rect.
                    frameSource.ColRects.Remove(colRects[i].Key);
                    frameSource.ColRects[ev.Tag] = colRects[i].Value;
                }
                i++;
            }
            if (XFlipped)
            {
                EventContainer.Flip();
            }
        }

        public IAnimationStripFrame CopyFrame()
        {
            return null;
        }

        public IScorpionImage GetDefaultScorpionImage(IAnimationStripContainer container)
        {
            // GetFullPath is called on this cast result, so callers must pass a
            // RetroAnimatorStripContainer.
            var raContainer = container as RetroAnimatorStripContainer;

            int minX = int.MaxValue;
            int maxX = int.MinValue;
            int minY = int.MaxValue;
            int maxy = int.MinValue;

            List<Png> images = new List<Png>();

            foreach (Sprite sprite in frameSource.Sprites)
            {
                if (string.IsNullOrWhiteSpace(sprite.FramePath))
                {
                    // A null placeholder keeps images index-aligned with Sprites for the drawing
                    // loop below.
                    images.Add(null);
                    continue;
                }

                Png spriteImage = Functions_Drawing.LoadPng(raContainer.GetFullPath(sprite.FramePath));
                spriteImage.EdgeRectangle(container, sprite.XFlip, 0);

                int spriteX = sprite.HandleX;
                minX = Math.Min(minX, spriteX);
                minY = Math.Min(minY, sprite.HandleY);
                maxX = Math.Max(maxX, sprite.HandleX + spriteImage.Width);
                maxy = Math.Max(maxy, sprite.HandleY + spriteImage.Height);
                images.Add(spriteImage);
            }

            // The +1 makes the canvas one pixel larger than the span, e.g. one 16-pixel sprite at
            // handle 0 gives maxX 16 and width 17.
            int width = maxX - minX + 1;
            int height = maxy - minY + 1;
            ScorpionImageRGB newImage = new ScorpionImageRGB(width, height);

            for (int i = 0; i < frameSource.Sprites.Count; i++)
            {
                Sprite sprite = frameSource.Sprites[i];
                Png image = images[i];
                if (image == null) continue;

                for (int x = 0; x < image.Width; x++)
                {
                    for (int y = 0; y < image.Height; y++)
                    {
                        int imageX = sprite.HandleX;
                        int imageSampleX;
                        if (sprite.XFlip)
                        {
                            // A flipped sprite is sampled mirrored: target column x reads source
                            // column width - 1 - x.
                            imageSampleX = image.Width - x - 1;
                        }
                        else
                        {
                            imageSampleX = x;
                        }
                        int targetX = x + imageX - minX;
                        int targetY = y + sprite.HandleY - minY;

                        BigGustave.Pixel pixel = image.GetPixel(imageSampleX, y);

                        // Pixels that are not fully opaque are skipped, so later sprites overwrite
                        // earlier ones only where they are solid.
                        if (pixel.A < 255) continue;

                        newImage.SetPixel(targetX, targetY, pixel);
                    }
                }
            }


            return newImage;
        }

        /// <summary>
        /// Returns each sprite image with its handle and final flip, without composing them;
        /// sprites with an empty path are left out.
        /// </summary>
        public IEnumerable<ScorpionImagePart> GetParts(IAnimationStripContainer container)
        {
            var raContainer = container as RetroAnimatorStripContainer;

            List<ScorpionImagePart> parts = new List<ScorpionImagePart>();
            foreach (Sprite sprite in frameSource.Sprites)
            {
                if (string.IsNullOrWhiteSpace(sprite.FramePath)) continue;

                bool xFlip = XFlipped;
                // The sprite's own flip toggles the frame's flip, e.g. a flipped sprite in a
                // flipped strip is drawn unflipped.
                if (sprite.XFlip) xFlip = !xFlip;

                Png spriteImage = Functions_Drawing.LoadPng(raContainer.GetFullPath(sprite.FramePath));
                parts.Add(new ScorpionImagePart(spriteImage, sprite.HandleX, sprite.HandleY, xFlip));
            }
            return parts;
        }
        /// <summary>
        /// Mirrors a handle when the frame is flipped, e.g. handleX 4 and width 10 give -4 - 9 =
        /// -13; unflipped handles pass through.
        /// </summary>
        public int FlipOnX(int handleX, int width)
        {
            if (XFlipped)
            {
                handleX *= -1;
                handleX -= width - 1;
            }
            return handleX;
        }
    }
}
