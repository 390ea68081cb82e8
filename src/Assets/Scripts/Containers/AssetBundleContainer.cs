/*
 * Loads an asset bundle's settings from JSON and chooses its palette: OverridePalette returns the
 * caller's default palette unless the bundle names a palette image. Setting PaletteImagePath marks
 * the container dirty.
 */
using Assets.Scripts.Entities;
using System.Collections.Generic;
using System.Drawing;

namespace Assets.Scripts.Containers
{
    public class AssetBundleContainer : ContainerBaseJSON<AssetBundle> 
    {
        public string PaletteImagePath
        {
            get => Data.PaletteImagePath;
            set
            {
                this.Data.PaletteImagePath = value;
                this.IsDirty = true;
            }
        }

        public override string Extension => "assetbundle";

        /// <summary>
        /// Looks for a custom palette of the standard PNG type.
        /// </summary>
        public List<Color> OverridePalette(List<Color> defaultPalette)
        {
            // A null, empty or whitespace path means there is no override, so the same list
            // instance that was passed in is returned.
            if (string.IsNullOrWhiteSpace(Data.PaletteImagePath))
                return defaultPalette;
                        
            var palette = new List<Color>();
            // The stored path is appended directly to FolderPath with no separator inserted
            // between them.
            Functions_Drawing.LoadPalette(palette, FolderPath + this.Data.PaletteImagePath);                
            return palette;
        }
    }
}
