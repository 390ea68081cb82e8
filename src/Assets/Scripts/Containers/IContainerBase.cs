/// <summary>
/// The members every container shares: its folder, a settable dirty delay, and saving.
/// </summary>
public interface IContainerBase
{
    string FolderPath { get; }
    float DirtyDelay { get; set; }
    void Save();
}
