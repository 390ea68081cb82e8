/*
 * Wraps a .tmx map, read and written as XML into Map, and exposes most map settings as typed
 * properties over string entries in Data's property list, each with default text used when unset.
 * It also derives companion data: a parallax slice CSV next to the map, a palette with a range of
 * colors replaced from an image, a parallax texture, and teleporter names. MapTexture renders all
 * enabled layers from their tileset images into one cached Texture2D, copying tiles on the GPU
 * when supported and through a pixel array otherwise.
 */
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Assets.Scripts.ScorpionCSV;
using Newtonsoft.Json;
using Scorpion.Entities;
using Scorpion.XML;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using UnityEngine;
using Color = System.Drawing.Color;
using Graphics = UnityEngine.Graphics;

public class MapContainer : ContainerBaseXML<Map>, ICopperRainbowContainer
{
    public override string Extension
    {
        get
        {
            return "tmx";
        }
    }

    /// <summary>
    /// Fixed value reported through ICopperRainbowContainer.
    /// </summary>
    public int MinimumCopper
    {
        get
        {
            return 1;
        }
    }

    public static List<string> AllTeleporters
    {
        get
        {
            // Collects teleporter names from every loaded map in Manager.MapDictionary; the same
            // name on two maps appears twice.
            var list = new List<string>();
            foreach (var map in Manager.Instance.MapDictionary.Values)
            {
                list.AddRange(map.Teleporters);
            }
            return list;
        }
    }

    /// <summary>
    /// The teleporters defined on this map
    /// </summary>
    public List<string> Teleporters
    {
        get
        {
            // Lowercases each non-blank TeleportName among the map's events and skips blank ones.
            var teleportList = new List<string>();
            foreach (var obj in Data.events)
            {
                if (!string.IsNullOrWhiteSpace(obj.TeleportName))
                {
                    teleportList.Add(obj.TeleportName.ToLowerInvariant());
                }
            }
            return teleportList;
        }
    }

    /// <summary>
    /// File with the data of each parallax slice
    /// </summary>
    public string ParallaxDataPath
    {
        get
        {
            // The file sits beside the map, e.g. level1.tmx gives level1.parallax.csv in the same
            // folder.
            return FolderPath + Path.GetFileNameWithoutExtension(FilePath) + ".parallax.csv";
        }
    }

    /// <summary>
    /// Create default parallax slices data if file doesn't exist
    /// </summary>
    public void CreateParallaxData()
    {
        if (!File.Exists(ParallaxDataPath))
        {
            ScorpionCSV.Serialize(ParallaxDataPath, new List<ParallaxSlice>() { new ParallaxSlice() });
        }
    }

    /// <summary>
    /// Parallax slice data on this map
    /// </summary>
    public List<ParallaxSlice> ParallaxSlices
    {
        get
        {
            // Makes sure the file exists with one default slice, then reads it from disk on every
            // access, so edits to the returned list are not saved.
            CreateParallaxData();
            return ScorpionCSV.Deserialize<ParallaxSlice>(ParallaxDataPath);
        }
    }

    public bool Copper24
    {
        get
        {
            // Stored as text; reads the default text 0 when unset, and the setter writes
            // bool.ToString and marks the map dirty.
            return Functions.ToBool(Data.GetProperty("copper_24", "0"));
        }
        set
        {
            Data.SetProperty("copper_24", "bool", value.ToString());
            IsDirty = true;
        }
    }

    public int FirstCopper
    {
        get
        {
            return Functions.ToInt(Data.GetProperty("first_copper", "0"));
        }
        set
        {
            Data.SetProperty("first_copper", "int", value.ToString());
            IsDirty = true;
        }
    }

    /// <summary>
    /// Path of the Amiga background
    /// </summary>
    public string Amiga_Background
    {
        get
        {
            return Data.GetProperty("amiga_panel", "");
        }
        set
        {
            Data.SetProperty("amiga_panel", "string", value);
            IsDirty = true;
        }
    }

    /// <summary>
    /// Path of the MD parallax map
    /// </summary>
    public string MD_Parallax
    {
        get
        {
            return Data.GetProperty("md_parallax", "");
        }
        set
        {
            Data.SetProperty("md_parallax", "string", value);
            IsDirty = true;
        }
    }

    /// <summary>
    /// DivertTimer on the map
    /// </summary>
    public string DivertTimer
    {
        get
        {
            return Data.GetProperty("divert_timer", "");
        }
        set
        {
            // This setter does not mark the map dirty. The same holds for StartUp, StartUp_Delay,
            // DivertTimerFrames, both color-override settings, SpriteParallaxPath,
            // PaletteImagePath, ZeroIsTransparent and AlwaysInclude.
            Data.SetProperty("divert_timer", "string", value);
        }
    }

    /// <summary>
    /// Startup script on the map
    /// </summary>
    public string StartUp
    {
        get
        {
            return Data.GetProperty("startup", "");
        }
        set
        {
            Data.SetProperty("startup", "string", value);
        }
    }

    public int StartUp_Delay
    {
        get
        {
            // Defaults to 1 when unset; Functions.ToInt converts the stored text.
            return Functions.ToInt(Data.GetProperty("startup_delay", "1"));
        }
        set
        {
            Data.SetProperty("startup_delay", "int", value.ToString());
        }
    }

    public int DivertTimerFrames
    {
        get
        {
            return Functions.ToInt(Data.GetProperty("divert_timerframes", "0"));
        }
        set
        {
            Data.SetProperty("divert_timerframes", "int", value.ToString());
        }
    }

    public int OverrideColorStart
    {
        get
        {
            return Functions.ToInt(Data.GetProperty("override_color_start", "0"));
        }
        set
        {
            Data.SetProperty("override_color_start", "int", value.ToString());
        }
    }

    public int OverrideColorCount
    {
        get
        {
            // Defaults to 256 when unset; OverridePalette uses this as the number of entries to
            // replace.
            return Functions.ToInt(Data.GetProperty("override_color_count", "256"));
        }
        set
        {
            Data.SetProperty("override_color_count", "int", value.ToString());
        }
    }

    public string Parent
    {
        get
        {
            return Data.GetProperty("parent", "");
        }
        set
        {
            Data.SetProperty("parent", "string", value);
            IsDirty = true;
        }
    }

    public MapRestrictions MapRestrictions
    {
        get
        {
            // If the stored text is not a member name, TryParse leaves value at the enum's
            // default.
            Enum.TryParse(Data.GetProperty("maprestrictions", "None"), out MapRestrictions value);
            return value;
        }
        set
        {
            Data.SetProperty("maprestrictions", "string", value.ToString());
            IsDirty = true;
        }
    }

    public MapRestrictionsMD MapRestrictionsMD
    {
        get
        {
            Enum.TryParse(Data.GetProperty("maprestrictionsmd", "None"), out MapRestrictionsMD value);
            return value;
        }
        set
        {
            Data.SetProperty("maprestrictionsmd", "string", value.ToString());
            IsDirty = true;
        }
    }

    public TileModesMD SuggestedTileMode
    {
        get
        {
            // When md_tilemodes was never stored, the mode is inferred: OnePlane if MD_Parallax is
            // set, TwoPlane if not. Otherwise the stored mode is used.
            if (string.IsNullOrEmpty(Data.GetProperty("md_tilemodes", "")))
            {
                //Search for old parallax to determine suggested
                if (!string.IsNullOrEmpty(MD_Parallax))
                {
                    return TileModesMD.OnePlane;
                }
                else
                {
                    return TileModesMD.TwoPlane;
                }
            }
            else
            {
                return TileModesMD;
            }
        }
    }

    public TileModesMD TileModesMD
    {
        get
        {
            // Reads OnePlane when unset; unparseable text falls back to the enum default.
            Enum.TryParse(Data.GetProperty("md_tilemodes", "OnePlane"), out TileModesMD value);
            return value;
        }
        set
        {
            Data.SetProperty("md_tilemodes", "string", value.ToString());
            IsDirty = true;
        }
    }

    public string SpriteParallaxPath
    {
        get
        {
            return Data.GetProperty("parallax_path", "");
        }
        set
        {
            Data.SetProperty("parallax_path", "file", value);
        }
    }

    public string PaletteImagePath
    {
        get
        {
            return Data.GetProperty("override_palette", "");
        }
        set
        {
            Data.SetProperty("override_palette", "file", value);
        }
    }

    public bool ZeroIsTransparent
    {
        get
        {
            return Functions.ToBool(Data.GetProperty("skip_transparent", "false"));
        }
        set
        {
            Data.SetProperty("skip_transparent", "bool", value.ToString());
        }
    }

    /// <summary>
    /// Default palette always gets overriden, only the selected colors get replaced
    /// </summary>
    public List<Color> OverridePalette(List<Color> defaultPalette)
    {
        if (string.IsNullOrWhiteSpace(PaletteImagePath))
        {
            // Without a palette image, the default list itself is returned, not a copy.
            return defaultPalette;
        }

        var newPalette = new List<Color>();
        Functions_Drawing.LoadPalette(newPalette, FindPath(PaletteImagePath));

        //Not performance-optimal, but we need the count regardless from edited anyway
        var combinedPalette = new List<Color>(defaultPalette);

        // Replaces up to OverrideColorCount entries starting at OverrideColorStart, limited by the
        // lengths of both palettes. E.g. a 16-color default, start 4, count 256 and an 8-color
        // image replace only entries 4 to 11.
        for (var index = 0; index < OverrideColorCount; index++)
        {
            if (index + OverrideColorStart < combinedPalette.Count && index < newPalette.Count)
            {
                combinedPalette[index + OverrideColorStart] = newPalette[index];
            }
        }

        return combinedPalette;
    }

    /// <summary>
    /// Only path on map data
    /// </summary>
    public string RainbowImagePath
    {
        get
        {
            // With the property unset this is just the folder path, which File.Exists reports as
            // absent in NeedsPanelConversion.
            return FolderPath + Data.GetProperty("rainbow_palette", "");
        }
    }

    public bool AlwaysInclude
    {
        get
        {
            return Data.GetBoolProperty("always_include");
        }
        set
        {
            Data.SetProperty("always_include", "boolean", value.ToString());
        }
    }

    /// <summary>Parallax texture used in Amiga/AGA/CD32/SScope 320x256 output</summary>
    public Texture2D ParallaxTexture
    {
        get
        {
            // The sprite parallax path is stored relative to the map's folder and is resolved
            // against the project folder here.
            var mapParallaxPath = SaveData.ProjectPath + GetProjectRelativePath(SpriteParallaxPath);

            if (mapParallaxPath is null || !File.Exists(mapParallaxPath))
            {
                // A missing image gives a blank 2x2 texture rather than null.
                return new Texture2D(2, 2);
            }
            else
            {
                var image = Functions_Drawing.LoadPng(mapParallaxPath);
                var texture = new Texture2D(32, image.Height);

                // Copies the 32-pixel-wide band of columns starting at x 32, flipping rows because
                // Texture2D rows run bottom-up, and makes every pixel opaque.
                for (var x = 0; x < 32; x++)
                {
                    for (var y = 0; y < image.Height; y++)
                    {
                        var pixel = image.GetPixel(x + 32, y);
                        texture.SetPixel(x, image.Height - y - 1, new Color32(pixel.R, pixel.G, pixel.B, 255));
                    }
                }
                texture.Apply();
                return texture;
            }
        }
    }

    public Vector2Int GetActorPosition(int tileId)
    {
        // Scans enabled layers in order, column by column, and returns the pixel position (tile
        // coordinates times 16) of the first cell holding tileId. No match gives (0,0), the same
        // result as a match in the top-left cell.
        foreach (var layer in from p in Data.layers where p.IsEnabled() select p)
        {
            var tiles = layer.data.Tiles;
            for (var x = 0; x < Data.width; x++)
            {
                for (var y = 0; y < Data.height; y++)
                {
                    if (tiles[x, y] == tileId)
                    {
                        return new Vector2Int(x * 16, y * 16);
                    }
                }
            }
        }

        return Vector2Int.zero;
    }

    /// <summary>
    /// Built once by MapTexture and reused afterwards; nothing in this class clears it.
    /// </summary>
    Texture2D _mapTexture;

    public Texture2D MapTexture(bool includeObjects)
    {
        // Only the first call's includeObjects matters, since later calls return the cached
        // texture. Tile ids of 513 and above are always drawn; other nonzero ids are drawn only
        // when includeObjects is true.
        if (_mapTexture == null)
        {
            // GPU copies require SetPixels32, consider disable if platform doesn't allow
            var fastVRAM = SystemInfo.copyTextureSupport >= (CopyTextureSupport.Basic | CopyTextureSupport.Copy3D | CopyTextureSupport.DifferentTypes | CopyTextureSupport.TextureToRT | CopyTextureSupport.RTToTexture);

            _mapTexture = new Texture2D(Data.width * Data.tilewidth, Data.height * Data.tileheight);
            _mapTexture.wrapMode = TextureWrapMode.Repeat;
            _mapTexture.filterMode = FilterMode.Point;
            // Starts from a fully transparent buffer so that cells with no drawn tile stay clear.
            var output = _mapTexture.GetPixels32();

            for (var i = 0; i < output.Length; i++)
            {
                output[i].a = 0;
            }

            // On the GPU path the cleared buffer is uploaded now, before tiles are copied straight
            // into the texture; the CPU path uploads after filling the buffer.
            if (fastVRAM)
            {
                _mapTexture.SetPixels32(output);
                _mapTexture.Apply();
            }

            var tilesets = new List<MapContainer_Tileset>();
            foreach (var tileset in Data.tilesets)
            {
                try
                {
                    // Setting FilePath here loads the tileset file so that its image path can be
                    // read.
                    var container = new TilesetContainer
                    {
                        FilePath = Functions.FixPath(FolderPath + "\\" + tileset.source),
                    };

                    var mapTileset = new MapContainer_Tileset
                    {
                        firstGid = tileset.firstgid,
                        bitmap = BitmapHandler.LoadBitmap(SaveData.ProjectPath + "/" + container.Image_RelativeToProject),
                    };

                    mapTileset.texture = new Texture2D(2, 2);
                    ImageConversion.LoadImage(mapTileset.texture, File.ReadAllBytes(SaveData.ProjectPath + "/" + container.Image_RelativeToProject));
                    // Columns assume 16-pixel tiles; the bitmap supplies the image size and the
                    // Texture2D supplies the pixels.
                    mapTileset.columns = mapTileset.bitmap.Width / 16;
                    tilesets.Add(mapTileset);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not load tileset " + tileset.source + ": " + e.Message);
                    // A failed tileset still gets an entry with its firstGid and zero columns,
                    // which keeps the gid ranges in place. Its tiles are skipped, so lower layers
                    // show through.
                    tilesets.Add(new MapContainer_Tileset { firstGid = tileset.firstgid });
                }
            }

            var tiles = new List<int[,]>();
            foreach(var layer in from p in Data.layers where p.IsEnabled() select p)
            {
                tiles.Add(layer.data.Tiles);
            }

            for (var x = 0; x < Data.width; x++)
            {
                for (var y = 0; y < Data.height; y++)
                {
                    // Layers are tried from last to first, and the break after drawing stops at
                    // the first usable tile, so later layers cover earlier ones.
                    for (var layer = tiles.Count - 1; layer >= 0; layer--)
                    {
                        // Texture rows count from the bottom, so texture row y reads map row
                        // height-1-y; e.g. with height 20, texture row 0 takes map row 19.
                        var tile = tiles[layer][x, Data.height - 1 - y];
                        if (tile != 0 && (includeObjects || tile >= 513))
                        {
                            var tilesetIndex = tilesets.Count - 1;
                            // Walks back to the last tileset whose firstGid is at most the tile,
                            // which relies on tilesets being in ascending firstgid order; e.g.
                            // firstgids 1 and 257 put tile 300 in the second.
                            for (; tilesets[tilesetIndex].firstGid > tile; tilesetIndex--);

                            var tileset = tilesets[tilesetIndex];
                            if (tileset.columns > 0)
                            {
                                // The source position is flipped vertically too, e.g. 8 columns
                                // and local id 9 give sx 16 and sy equal to the bitmap height
                                // minus 32. Rows past the image give a negative sy and are
                                // skipped.
                                var id = tile - tileset.firstGid;
                                var sx = id % tileset.columns * 16;
                                var sy = tileset.bitmap.Height - 16 - (id / tileset.columns * 16);
                                if (sy >= 0)
                                {
                                    if (fastVRAM)
                                    {
                                        Graphics.CopyTexture(tileset.texture, 0, 0, sx, sy, 16, 16, _mapTexture, 0, 0, x * 16, y * 16);
                                    }
                                    else
                                    {
                                        // CPU processing:
                                        for (var px = 0; px < 16; px++)
                                        {
                                            for (var py = 0; py < 16; py++)
                                            {
                                                // The buffer index is the column plus the row times
                                                // the texture width, both offset by the cell's
                                                // 16-pixel position.
                                                output[px + (x * 16) + ((py + (y * 16)) * _mapTexture.width)] = tileset.texture.GetPixel(sx + px, sy + py);
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (!fastVRAM)
            {
                _mapTexture.SetPixels32(output);
                _mapTexture.Apply();
            }

            foreach (var tileset in tilesets)
            {
                // The bitmaps are needed only for their sizes and are disposed here.
                tileset.bitmap?.Dispose();
            }
        }
        return _mapTexture;
    }

    internal bool NeedsPanelConversion
    {
        get
        {
            // True when a rainbow palette image exists, when a sprite parallax path is set, or
            // when CopperPathExists reports true.
            return File.Exists(RainbowImagePath) || !Functions.IsNullOrWhiteSpace(SpriteParallaxPath) || this.CopperPathExists();
        }
    }

    internal void Select()
    {
        Singleton<MapManager>.Instance.Open(ID);
    }

    internal int MatchWord(string name)
    {
        // Adds matches from DivertTimer and from each tileset's file stem, e.g. source
        // tiles/forest.tsx is matched as forest.
        var count = 0;
        Functions.Match(DivertTimer, name, ref count);
        foreach (var tileset in Data.tilesets)
        {
            var parts = tileset.source.Split('.');
            var subparts = parts[0].Split('/');
            Functions.Match(subparts.Last(), name, ref count);
        }
        return count;
    }

    internal void FinishedConversion(string id)
    {
        // Storing the id as the Amiga background and removing rainbow_palette makes
        // RainbowImagePath fall back to the folder, so that clause of NeedsPanelConversion stops
        // holding.
        Amiga_Background = id;

        Data.properties.RemoveAll(p => p.name == "rainbow_palette");

        SetDirty(true, true);
    }
}
