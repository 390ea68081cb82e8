namespace Assets.Scripts.Export.GameMap
{
    public interface IGameMap
    {
    }
}
