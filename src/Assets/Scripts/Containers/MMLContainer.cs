/*
 * Holds MML sound files and derives two values: per-sound metadata kept in the project's shared
 * dictionary, and a group name read from the file text.
 */
using Assets.Scripts.Entities;
using System.IO;

namespace Assets.Scripts.Containers
{
    public class MMLContainer : ContainerBaseBinary
    {
        public override string Extension => "mml";

        public Project_SoundMetaData MetaData
        {
            get
            {
                var d = Manager.Instance.ProjectBase.Data.MMLMetaData;
                // Reading MetaData inserts a fresh entry for an unknown ID, so this getter changes
                // project data.
                if (!d.ContainsKey(ID)) d[ID] = new Project_SoundMetaData();
                return d[ID];
            }
        }

        public string Group
        {
            get
            {
                // The file is reread on each access. The first line starting with "#group " wins,
                // matched in any case after trimming, and its value is returned lower-cased; with
                // no such line the group is "bgm".
                foreach (var line in File.ReadAllLines(FilePath))
                    if (line.TrimToLowerInvariant().StartsWith("#group "))
                        return line.Trim().Substring("#group ".Length).TrimToLowerInvariant();

                return "bgm";
            }
        }
    }
}
