/*
 * Defines one frame of an animation strip: its duration, its handle point, flip, blank and
 * multiplex settings, its palette lines and render settings, and access to its image.
 */
using System.Collections.Generic;
using Assets.Scripts.ScorpionImage;
using Scorpion.Entities;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface IAnimationStripFrame
    {
        int Duration { get; }
        int HandleX { get; }
        int HandleY { get; }
        bool XFlipped { get; }
        bool IsBlank { get; }
        int Multiplexes { get; }
        int PaletteLine { get; }
        int PaletteLineNeo { get; }
        RenderTypes RenderType { get; }
        AnimationStrip.SpriteTypes SpriteType { get; }
        bool HighPriority { get; }
        bool ZeroIsTransparent { get; }
        /// <summary>
        /// Both image accessors take the strip container, so a frame's image and parts are resolved
        /// through the container that is passed in.
        /// </summary>
        IScorpionImage GetDefaultScorpionImage(IAnimationStripContainer container);
        IEnumerable<ScorpionImagePart> GetParts(IAnimationStripContainer container);
        int FlipOnX(int handleX, int width);
    }
}
