/*
 * Stores ScorpionSaveData as JSON through the JSON container base, for files with the ".savedata"
 * extension.
 */
using Assets.Scripts;
using Newtonsoft.Json;
using Scorpion.Entities;
using System.IO.Compression;
using Formatting = Newtonsoft.Json.Formatting;


namespace Assets.Scripts.Containers
{
    public class SaveDataContainer : ContainerBaseJSON<ScorpionSaveData>
    {
        public override string Extension => ".savedata";
    }
}
