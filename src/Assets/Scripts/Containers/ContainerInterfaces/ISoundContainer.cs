using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    /// <summary>
    /// IsDirty is settable, so callers can both mark and clear pending changes.
    /// </summary>
    public interface ISoundContainer
    {
        string ID { get; }
        string FilePath { get; }
        bool IsDirty { get; set; }
        bool CanBeCDMusic { get; }
        AudioClip ToClip(int period);
        void Copy(UnityAction<string> onDone);
        void Rename(UnityAction<string> onDone);
        void Delete();
    }
}
