/*
 * Loads a RetroAnimator project from a ".json" file through the JSON container base; strip
 * containers look up shared frames in its Data.
 */
using BigGustave;
using Newtonsoft.Json;
using NUnit.Framework;
using Assets;
using Assets.Scripts;
using Assets.Scripts.Entities;
using Assets.Scripts.ScorpionImage;
using RetroAnimator.Entities;
using Scorpion.Entities;


namespace Assets.Scripts.Containers
{
    public class RetroAnimatorProjectContainer : ContainerBaseJSON<RetroAnimator.Entities.Project>
    {
        public override string Extension => ".json";
    }
}
