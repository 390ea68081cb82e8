/*
 * Defines a map for export: its string and 16-bit numeric IDs, its container and custom palette,
 * the export step, and tile lookup by ID.
 */
using System.Collections.Generic;
using System.Drawing;
using Scorpion.Import.Tiled;

namespace Assets.Scripts.Export.GameMap
{
    public interface IGameMap
    {
        string ID { get; set; }
        short NumericID { get; set; }
        MapContainer Container { get; set; }
        List<Color> CustomPalette { get; set; }

        void Export();

        TiledData GetTileData(int id);
    }
}
