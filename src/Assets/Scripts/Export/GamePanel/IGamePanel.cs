/*
 * Defines a panel for export: its key and 16-bit numeric ID, its container and data, its PNG
 * images and palette, and a crunch switch.
 */
using System.Collections.Generic;
using System.Drawing;
using Scorpion.Entities;

namespace Assets.Scripts.Export.GamePanel
{
    public interface IGamePanel
    {
        string Key { get; set; }
        PanelContainer Container { get; set; }
        Panel Data { get; }
        short NumericID { get; set; }
        BigGustave.Png Bitmap { get; set; }
        BigGustave.Png BitmapCopper { get; set; }
        List<Color> Palette { get; set; }
        bool ForceCrunch { get; set; }

        /// <summary>
        /// Export returns the panel's bytes and hands back the shape bytes, a second list, through
        /// the out parameter.
        /// </summary>
        List<byte> Export(out List<byte> shapeBytes);
    }
}
