/*
 * Sound container helpers keyed by container.ID. Metadata comes from the project's SoundMetaData
 * map, and word matching and opening the sound in the audio manager both build on that ID.
 */
using Assets.Scripts.Entities;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public static class ISoundContainerExtensions
    {
        public static int MatchWord(this ISoundContainer container, string word)
        {
            int Match = 0;
            Functions.Match(container.MetaData().LinkedMap, word, ref Match);
            return Match;
        }

        /// <summary>
        /// On first access an empty metadata entry is created and stored, so this never returns
        /// null.
        /// </summary>
        public static Project_SoundMetaData MetaData(this ISoundContainer container)
        {
            var soundMetaData = Singleton<Manager>.Instance.ProjectBase.Data.SoundMetaData;

            if (!soundMetaData.ContainsKey(container.ID))
            {
                soundMetaData[container.ID] = new Project_SoundMetaData();
            }

            return soundMetaData[container.ID];
        }

        public static void Select(this ISoundContainer container)
        {
            Singleton<AudioAnim5Manager>.Instance.OpenSound(container.ID);
        }
    }
}
