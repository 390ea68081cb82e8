/*
 * Extension helpers shared by animation strip containers and their frames. TransparentModulus
 * picks how many palette entries one transparent group spans, from the compiler, the graphics mode
 * and the frame's sprite settings. AnimationNames, FlippedName and SubContainers pair a strip with
 * its auto-flipped left/right counterpart. MatchWord and the codeblock helpers work from the
 * strip's properties and per-frame event containers, and Select opens the strip by ID in the
 * animation manager.
 */
using Assets.Scripts.Compiler;
using BigGustave;
using Scorpion.Entities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public static class IAnimationStripExtensions
    {
        public static int TransparentModulus(this IAnimationStripFrame SourceFrame, GraphicModes GfxMode)
        {
            // The Mega Drive check comes first, so that compiler gets 16 whatever the mode or
            // render type.
            if (Manager.Compiler == Compilers.megadrive)
            {
                return 16;
            }

            int modulus = GfxMode.GetModulusForGFXMode(SourceFrame.ZeroIsTransparent);

            // Sprite render types replace the mode's value: Attached_16colors gives 16 and any
            // other sprite type gives 4.
            if (SourceFrame.RenderType == RenderTypes.OnlySprite || SourceFrame.RenderType == RenderTypes.AutoSprite)
            {
                if (SourceFrame.SpriteType == AnimationStrip.SpriteTypes.Attached_16colors)
                {
                    modulus = 16;
                }
                else
                {
                    modulus = 4;
                }
            }

            return modulus;
        }
        
        public static List<string> AnimationNames(this IAnimationStripContainer container)
        {
            List<string> result = new List<string>()
            {
                container.ID
            };

            if (container.AutoFlip)
            {
                // The list holds the ID itself and, for auto-flipping strips, the mirrored name,
                // e.g. a left-facing ID plus its right-facing form.
                result.Add(container.FlippedName());
            }

            return result;
        }

        public static string FlippedName(this IAnimationStripContainer container)
        {
            if (container.AutoFlip)
            {
                // If AutoFlip is set but the ID carries neither a left nor a right marker, the ID
                // comes back unchanged.
                if (container.ID.IsAutoFlipLeft())
                {
                    return container.ID.AutoFlipRight();
                }
                else if (container.ID.IsAutoFlipRight())
                {
                    return container.ID.AutoFlipLeft();
                }
            }

            return container.ID;
        }

        
        public static IEnumerable<IAnimationStripContainer> SubContainers(this IAnimationStripContainer container)
        {
            List<IAnimationStripContainer> result = new List<IAnimationStripContainer>();
            result.Add(container);
            if (container.AutoFlip) result.Add(container.FlippedAnimation);
            // The list is sorted with string.CompareTo on the IDs, so the original strip is not
            // necessarily first.
            result.Sort((x, y) => x.ID.CompareTo(y.ID));
            return result;
        }

        public static string DurationString(this IAnimationStripFrame frame)
        {
            // A zero or negative duration is shown as the infinity sign.
            if (frame.Duration <= 0) return "∞";
            return frame.Duration.ToString();
        }

        public static int FixedDuration(this IAnimationStripFrame frame)
        {
            // Durations below 1 return 0 without reaching FixFrames.
            if (frame.Duration < 1) return 0;
            return ProjectManager.ProjectContainer.FixFrames(frame.Duration);
        }

        public static int MatchWord(this IAnimationStripContainer container, string word)
        {
            int occurances = 0;

            // The counter is passed by ref, so matches in LinkedMap and OnFinish add up into one
            // total.
            container.LinkedMap.Match(word, ref occurances);
            container.OnFinish.Match(word, ref occurances);


            return occurances;
        }

        public static bool RequiresAutogenCodeblock(this IAnimationStripContainer container, int index)
        {
            // Frame 0 of a synchronised strip needs a generated codeblock even when it has no
            // events.
            if (index == 0 && container.IsSynchronised) return true;
            
            return container.GetEventContainer(index).Events.Count() > 0;
        }
        public static string GetTriggerCodeblockName(this IAnimationStripContainer container, int frameId)
        {
            if (container.RequiresAutogenCodeblock(frameId))
            {
                // E.g. ID "walk" and frame 3 give "autogen_walk_3"; frames that need no block get
                // an empty string.
                return "autogen_" + container.ID + "_" + frameId.ToString();
            }
            else
            {
                return "";
            }
        }

        public static void Select(this IAnimationStripContainer container)
        {
            AnimationManager.Instance.Open(container.ID);
        }
    }
}
