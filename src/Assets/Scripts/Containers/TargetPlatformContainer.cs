/*
 * Loads a target platform description from JSON and answers feature queries for it. A platform may
 * name a parent in the manager's platform dictionary, and any feature the platform does not list
 * is looked up on that parent in turn. The three Required flags are feature checks, and
 * MaxPaletteLines gives the palette lines left over for each compiler.
 */
using Assets;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using NUnit.Framework;
using Scorpion.Entities;
using System.Linq;

namespace Assets.Scripts.Containers
{
    public class TargetPlatformContainer : ContainerBaseJSON<TargetPlatform>
    {
        public override string Extension => "targetplatform";
        public Compilers Compiler => Data.Compiler;
        public bool Amiga_AGARequired => HasFeature(TargetPlatformFeatures.amiga_aga);
        public bool MegaDrive_32XRequired => HasFeature(TargetPlatformFeatures.megadrive_32x);
        public bool Pico_Required => HasFeature(TargetPlatformFeatures.pico);

        public TargetPlatformContainer Parent
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Data.ParentPlatform))
                {
                    return null;
                }
                // A parent name that is missing from the dictionary ends the inheritance chain
                // with null.
                if (!Singleton<Manager>.Instance.TargetPlatformDictionary.TryGetValue(Data.ParentPlatform, out TargetPlatformContainer result))
                {
                    return null;
                }
                return result;
            }
        }

        public bool HasFeature(TargetPlatformFeatures feature)
        {
            if (Data != null
                && Data.Features != null
                && Data.Features.Count > 0
                && Data.Features.Any(p => p == feature))
            {
                return true;
            }

            // Falls back up the parent chain; a platform with no parent answers false.
            return Parent?.HasFeature(feature) ?? false;
        }

        internal int MaxPaletteLines(int paletteLines)
        {
            // E.g. 20 palette lines give 16 for Mega Drive and 4 for Neo Geo; every other compiler
            // gets 0.
            switch (Compiler)
            {
                case Compilers.megadrive:
                    return paletteLines - 4;
                case Compilers.neogeo:
                    return paletteLines - 16;
                default:
                    return 0;
            }
        }
    }
}
