using UnityEngine.Events;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    /// <summary>
    /// Copy and Rename report back through onDone with a string rather than returning one.
    /// </summary>
    public interface IMusicContainer
    {
        string ID { get; }
        string FilePath { get; }
        void Copy(UnityAction<string> onDone);
        void Rename(UnityAction<string> onDone);
        void Delete();
    }
}
