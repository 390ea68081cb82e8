public class ProjectManager : ManagerBase<ProjectManager>
{
    public override void ResetView()
    {
    }
}

public enum ExportOption
{
    CompileOnly
}
