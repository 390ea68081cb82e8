namespace Assets.Scripts.Export.GamePanel
{
    public interface IGamePanel
    {
    }
}
