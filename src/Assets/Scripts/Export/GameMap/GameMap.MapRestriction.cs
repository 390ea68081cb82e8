namespace Assets.Scripts.Export.GameMap
{
    public partial class GameMap<T>
    {
        /// <summary>
        /// The map's memory restrictions as the engine reads them; a map without platform rules has none.
        /// </summary>
        public virtual int MapRestrictionInt => (int)Scorpion.Entities.MapRestrictions.None;
    }
}
