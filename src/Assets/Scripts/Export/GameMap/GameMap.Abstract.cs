namespace Assets.Scripts.Export.GameMap
{
    public abstract partial class GameMap<T>
    {
        public abstract int MapRestrictionInt { get; }
    }
}
