/*
 * Keeps a tileset's data in line with its image, treating every tile as 16 by 16 pixels. Verify
 * checks each tile's repair flag and falls back to Repair on the first flag or on any exception.
 * Repair reloads the image from the project folder and resizes the tile list to the image's tile
 * count. It then copies saved per-tile settings back by id before the base repair runs.
 * ConfigureImage instead writes a new image beside the tileset file, builds a fresh tile list and
 * saves.
 */
using Newtonsoft.Json;
using Scorpion.XML;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TilesetContainer : ContainerBaseXML<TileSet>
{
    public override string Extension { get { return "tileset.tsx"; } }
    public string Image_RelativeToProject
    {
        get
        {
            if (Data == null || Data.image == null) return null;
            return GetProjectRelativePath(Data.image.source);
        }
    }
    public override void Verify()
    {
        try
        {
            // A null Data or tiles list throws here, and the catch sends that case to Repair as
            // well.
            foreach (var tile in Data.tiles)
            {
                if (tile.NeedsRepair) { Repair(); return; }
            }
        }
        catch (Exception)
        {
            Repair(); return;
        }
    }
    public override void Repair()
    {
        var texture = Functions.GetTexture($"{SaveData.ProjectPath}\\{Image_RelativeToProject}");
        // Repair cannot size the tile list without the image, so a missing texture stops it with a
        // message for the user.
        if (texture == null)
            throw new Assets.Scripts.SimpleException($"Tileset {FilePath} has an invalid image set. Please repair in Tiled or delete the tileset.");

        // Integer division drops partial tiles at the right and bottom edges: a 100x40 image gives
        // 6 columns by 2 rows, so 12 tiles.
        var tilecount = (texture.width / 16) * (texture.height / 16);
        Data.name = ID;
        Data.columns = texture.width / 16;
        Data.tilecount = tilecount;
        Data.tilewidth = Data.tileheight = 16;
        if (Data.tiles == null) Data.tiles = new List<Tile>();
        // The clone is taken before trimming so that settings are still found by their old id
        // after tiles are removed and ids are reassigned by position.
        var backupTileData = Functions.JSONClone(Data.tiles);
        while (Data.tiles.Count > tilecount) Data.tiles.RemoveAt(Data.tiles.Count() - 1);
        while (Data.tiles.Count < tilecount) Data.tiles.Add(new Tile());
        for (int i = 0; i < tilecount; i++)
        {
            // Tiles are matched by stored id, not list position. An id with no saved tile gets the
            // defaults of a new Tile, and if ids are duplicated the first one wins.
            var originalTile = backupTileData.FirstOrDefault(p => p.id == i) ?? new Tile();
            Data.tiles[i].id = i;
            Data.tiles[i].IsPlatform = originalTile.IsPlatform;
            Data.tiles[i].IsSolid = originalTile.IsSolid;
            Data.tiles[i].MD_Palette_TL = originalTile.MD_Palette_TL;
            Data.tiles[i].MD_Palette_TR = originalTile.MD_Palette_TR;
            Data.tiles[i].MD_Palette_BL = originalTile.MD_Palette_BL;
            Data.tiles[i].MD_Palette_BR = originalTile.MD_Palette_BR;
            Data.tiles[i].MD_FG_Priority_TL = originalTile.MD_FG_Priority_TL;
            Data.tiles[i].MD_FG_Priority_TR = originalTile.MD_FG_Priority_TR;
            Data.tiles[i].MD_FG_Priority_BL = originalTile.MD_FG_Priority_BL;
            Data.tiles[i].MD_FG_Priority_BR = originalTile.MD_FG_Priority_BR;
            Data.tiles[i].MD_BG_Priority_TL = originalTile.MD_BG_Priority_TL;
            Data.tiles[i].MD_BG_Priority_TR = originalTile.MD_BG_Priority_TR;
            Data.tiles[i].MD_BG_Priority_BL = originalTile.MD_BG_Priority_BL;
            Data.tiles[i].MD_BG_Priority_BR = originalTile.MD_BG_Priority_BR;
            Data.tiles[i].Neo_Palette = originalTile.Neo_Palette;
            Data.tiles[i].Neo_AutoAnim = originalTile.Neo_AutoAnim;
            Data.tiles[i].AnimateProperties = originalTile.AnimateProperties;
        }
        base.Repair();
    }
    internal void ConfigureImage(System.Drawing.Bitmap sourceImage)
    {
        var fileName = Functions.FileNameOnly(FilePath);
        var path = System.IO.Path.GetDirectoryName(FilePath) + "/";
        // The image is saved as the tileset's name plus .tileset.png, and source holds only that
        // file name, so TileSetImage_Path resolves it against the tileset's folder.
        sourceImage.Save($"{path}{fileName}.tileset.png");
        Data.image = new TileSetImage
        {
            source = $"{fileName}.tileset.png",
            width = sourceImage.Width,
            height = sourceImage.Height
        };
        var tilecount = (sourceImage.Width / 16) * (sourceImage.Height / 16);
        Data.name = fileName;
        Data.columns = sourceImage.Width / 16;
        Data.tilecount = tilecount;
        Data.tilewidth = Data.tileheight = 16;
        // Existing tiles are replaced rather than merged, so any earlier per-tile settings are
        // lost.
        Data.tiles = new List<Tile>();
        for (int i = 0; i < tilecount; i++)
        {
            var tile = new Tile() { id = i };
            tile.IsSolid = false;
            tile.IsPlatform = false;
            Data.tiles.Add(tile);
        }
        Save();
    }
    /// <summary>
    /// Throws if Data or its image is null, unlike Image_RelativeToProject, which returns null in
    /// that case.
    /// </summary>
    public string TileSetImage_Path => System.IO.Path.GetDirectoryName(FilePath) + "\\" + Data.image.source;
    public System.Drawing.Bitmap TileSetImage_AsBitmap => BitmapHandler.LoadBitmap(TileSetImage_Path);
}
