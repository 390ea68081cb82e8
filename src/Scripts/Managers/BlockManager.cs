/*
 * Drives a block editor: it keeps the ID of one selected block, lists every block whose ID passes
 * a text filter as a selectable row, and reads and writes the selected block's properties through
 * lowercase string keys. The selection is stored only as an ID, and SelectedBlock looks it up in
 * Manager.Instance.BlockDictionary on every access, so it turns null once that entry is gone.
 * Assigning SelectedBlockID always calls RefreshUI, and several paths reassign the same value just
 * to redraw. Property edits mark the block dirty. Create, copy, rename and image actions finish
 * inside callbacks from file dialogs or the block's own methods.
 */
using Assets.Scripts;
using Scorpion.Entities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SFB;
using System.IO;
using System;

public class BlockManager : ZoomableManager<BlockManager>
{
    [Header("Block List")]
    public Transform BlockListRoot;

    //***********************************
    // Properties
    //***********************************
    string _selectedBlockID;
    /// <summary>
    /// Text used to narrow both the listed rows and the up/down stepping in Update. Setting it
    /// through SetValue clears the selection.
    /// </summary>
    string Filter;

    public BlockContainer SelectedBlock
    {
        get
        {
            // Returns null both when nothing is selected and when the stored ID no longer has a
            // dictionary entry, for example right after a delete or during a rename.
            if (_selectedBlockID == null || !Manager.Instance.BlockDictionary.ContainsKey(_selectedBlockID))
                return null;
            return Manager.Instance.BlockDictionary[_selectedBlockID];
        }
    }

    public string SelectedBlockID
    {
        get { return _selectedBlockID; }
        set
        {
            // Every assignment, including one with the same value, passes through
            // StandardizeSymbolIfNotNull and then redraws the UI.
            _selectedBlockID = value.StandardizeSymbolIfNotNull();
            RefreshUI();
        }
    }

    //***********************************
    // Update
    //***********************************

    public override void Update()
    {
        // Base processing runs first, then at most one pressed command is handled per frame.
        base.Update();

        switch (Functions.PressedCommand())
        {
            case Functions.PressedCommandTypes.GoUp:
                // Moves the selection one step back (-1) or forward (+1) through the blocks that
                // match the current filter, starting from the current block.
                SelectedBlockID = WrapSelection(SelectedBlock, Manager.Instance.BlockDictionary, -1, Filter);
                break;
            case Functions.PressedCommandTypes.GoDown:
                SelectedBlockID = WrapSelection(SelectedBlock, Manager.Instance.BlockDictionary, 1, Filter);
                break;
            case Functions.PressedCommandTypes.Redo:
                SelectedBlock?.PopFromRedoBuffer();
                // Undo and redo change the block's data but not its ID, so the ID is reassigned to
                // itself only to force a RefreshUI through the setter.
                SelectedBlockID = SelectedBlockID;
                break;
            case Functions.PressedCommandTypes.Undo:
                SelectedBlock?.PopFromUndoBuffer();
                SelectedBlockID = SelectedBlockID;
                break;
        }
    }

    //******************************************
    // Think
    //******************************************

    public override void ResetView()
    {
        base.ResetView();
        // Rows are rebuilt from nothing each time, so a filter change never leaves old rows
        // behind.
        Functions.DestroyChildren(BlockListRoot);

        // Create a row for each block in the selector
        foreach (var blockID in Manager.Instance.BlockDictionary.Keys.OrderBy(p => p))
        {
            // Only IDs that pass the filter get a row, and the rows appear in sorted ID order.
            if (Functions.MatchesFilter(blockID, Filter))
            {
                var blockSelector = Instantiate(Manager.Instance.GenericListTemplate);   //Clone a new row.
                blockSelector.transform.SetParent(BlockListRoot, false);
                // After lowercasing, this row ID matches the "selectedblock" key that GetValue and
                // SetValue handle.
                blockSelector.ID = "SelectedBlock";  //For binding the selection button
                blockSelector.Value = blockID;  //set the shown label and value link
            }
        }

        RefreshUI();
    }

    //***********************************
    // Think
    //***********************************

    public override string GetValue(string parameter)
    {
        // Keys are compared case-insensitively because they are lowercased before both switches.
        parameter = parameter.ToLowerInvariant();
        switch (parameter)
        {
            case "filter":
                return Filter;
            case "selectedblock":
                return SelectedBlockID;
        }

        // These two keys work without a selection; every key after this point needs a selected
        // block and reads as an empty string when there is none.
        if (SelectedBlockID == null) return "";
        switch (parameter)  {
            case "tag":
                return SelectedBlock.SuggestedTag;
            case "palettelineneo":
                return SelectedBlock.Data.PaletteLineNeo.ToString();
			case "zeroistransparent":
                return SelectedBlock.Data.ZeroIsTransparent.ToString();
            case "playercollisionoverride":
                return SelectedBlock.Data.PlayerCollisionOverride.ToString();
            case "projectilecollisionoverride":
                return SelectedBlock.Data.ProjectileCollisionOverride.ToString();
            case "blocksolidtype":
                return SelectedBlock.Data.BlockSolidType.ToString();
            case "blockimage":
                return Functions.GetRelativePath(SaveData.ProjectPath, SelectedBlock.ImagePath);
            case "linkedmap":
                return SelectedBlock.Data.LinkedMap;
            case "tileid":
                // A negative TileID means no tile is assigned and is shown as blank. SetValue
                // stores -1 for any text that is not a number, so "" becomes -1 and reads back as
                // "".
                if (SelectedBlock.Data.TileID < 0) return "";
                return SelectedBlock.Data.TileID.ToString();
			case "replacetileproperties":
                return SelectedBlock.Data.ReplaceTileProperties.ToString();
			case "fastblit":
				return SelectedBlock.Data.FastBlit.ToString();
            case "isinvisible":
                return SelectedBlock.Data.IsInvisible.ToString();
            case "onplayercollision":
                return SelectedBlock.Data.Divert_PlayerCollision ?? "";
            case "onplayerhit":
                return SelectedBlock.Data.Divert_PlayerHit ?? "";
            case "onprojectilecollision":
                return SelectedBlock.Data.Divert_ProjectileCollision ?? "";
            case "onplayeroverlap":
                return SelectedBlock.Data.Divert_PlayerOverlap ?? "";
            case "palette_tl":
                return SelectedBlock.Data.Palette_TL.ToString();
            case "palette_tr":
                return SelectedBlock.Data.Palette_TR.ToString();
            case "palette_bl":
                return SelectedBlock.Data.Palette_BL.ToString();
            case "palette_br":
                return SelectedBlock.Data.Palette_BR.ToString();
            case "priority_tl":
                return SelectedBlock.Data.Priority_TL.ToString();
            case "priority_tr":
                return SelectedBlock.Data.Priority_TR.ToString();
            case "priority_bl":
                return SelectedBlock.Data.Priority_BL.ToString();
            case "priority_br":
                return SelectedBlock.Data.Priority_BR.ToString();
            case "onanimationframe":
                // Example: if OnAnimationFrame is "Lava2" and a block with that ID exists, this
                // shows "Change to: Lava2"; if no such block exists, it shows "Goto: Lava2". A
                // blank or whitespace value is returned as it is, or as "" when null.
                if (!string.IsNullOrWhiteSpace(SelectedBlock.Data.OnAnimationFrame))
                {
                    if (Manager.Instance.BlockDictionary.ContainsKey(SelectedBlock.Data.OnAnimationFrame))
                        return $"Change to: {SelectedBlock.Data.OnAnimationFrame}";
                    else
                        return $"Goto: {SelectedBlock.Data.OnAnimationFrame}";
                }
                return SelectedBlock.Data.OnAnimationFrame ?? "";
        }
        return base.GetValue(parameter);
    }

    /// <summary>
    /// Opens the manager first and then selects the given ID, so the setter's RefreshUI runs
    /// against the opened view.
    /// </summary>
    internal void Open(string iD)
    {
        Open();
        SelectedBlockID = iD;
    }

    public override Vector2Int GetVector2(string parameter)
    {
        if (SelectedBlockID == null) return Vector2Int.zero;

        parameter = parameter.ToLowerInvariant();
        switch (parameter)
        {
            case "position":
                return new Vector2Int(SelectedBlock.Data.X, SelectedBlock.Data.Y);
        }
        return base.GetVector2(parameter);
    }

    public override void SetVector2(string parameter, Vector2Int value)
    {
        if (SelectedBlockID == null)
            return;

        parameter = parameter.ToLowerInvariant();
        switch (parameter)
        {
            case "position":
                // Snaps each coordinate to the nearest multiple of 16 through integer division: x
                // = 23 gives 31/16 = 1, so 16; x = 24 gives 32/16 = 2, so 32. Division truncates
                // toward zero, so x = -10 gives -2/16 = 0, so 0.
                SelectedBlock.Data.X = (value.x + 8) / 16 * 16;
                SelectedBlock.Data.Y = (value.y + 8) / 16 * 16;
                RefreshUI();
                break;
        }

        // The block is marked dirty after any call that has a selection, whatever the key.
        SelectedBlock.IsDirty = true;
    }

    //***********************************
    // Functions
    //***********************************
    public override void SetValue(string parameter, string value)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "filter":
                // The backing field is cleared instead of the property, so the setter's RefreshUI
                // is skipped; ResetView rebuilds the rows and refreshes afterwards.
                _selectedBlockID = null;
                Filter = value;
                ResetView();
                return;
            case "selectedblock":
                SelectedBlockID = value;
                return;
        }
        if (SelectedBlockID == null)
            return;

        switch (parameter.ToLowerInvariant())
        {
            case "tag":
                SelectedBlock.Data.BlockTag = value;
                break;
            case "palettelineneo":
                SelectedBlock.Data.PaletteLineNeo = value.ToInt();
                break;
            case "palette_tl":
                SelectedBlock.Data.Palette_TL = value.ToNullInt();
                break;
            case "palette_tr":
                SelectedBlock.Data.Palette_TR = value.ToNullInt();
                break;
            case "palette_bl":
                SelectedBlock.Data.Palette_BL = value.ToNullInt();
                break;
            case "palette_br":
                SelectedBlock.Data.Palette_BR = value.ToNullInt();
                break;
            case "zeroistransparent":
                SelectedBlock.Data.ZeroIsTransparent = value.ToBool(false);
                break;
            case "playercollisionoverride":
                SelectedBlock.Data.PlayerCollisionOverride = value.ToEnum<BlockCollisionOverRide>();
                break;
            case "projectilecollisionoverride":
                SelectedBlock.Data.ProjectileCollisionOverride = value.ToEnum<BlockCollisionOverRide>();
                break;
            case "blocksolidtype":
                // Enum.TryParse writes straight into the field, so text that does not parse sets
                // the solid type to the enum's default value.
                Enum.TryParse(value, out SelectedBlock.Data.BlockSolidType);
                break;
            case "tileid":
                // On failure, TryParse has already written 0 into TileID, so the next line
                // overwrites it with the -1 "no tile" value.
                if (int.TryParse(value, out SelectedBlock.Data.TileID)) break;
                SelectedBlock.Data.TileID = -1;
                break;
            case "linkedmap":
                SelectedBlock.Data.LinkedMap = value;
                break;
            case "fastblit":
                SelectedBlock.Data.FastBlit = value.ToBool(false);
                break;
            case "isinvisible":
                SelectedBlock.Data.IsInvisible = value.ToBool(false);
                break;
            case "replacetileproperties":
                SelectedBlock.Data.ReplaceTileProperties = value.ToBool(false);
                break;
            case "onplayercollision":
                SelectedBlock.Data.Divert_PlayerCollision = value;
                break;
            case "onplayerhit":
                SelectedBlock.Data.Divert_PlayerHit = value;
                break;
            case "onprojectilecollision":
                SelectedBlock.Data.Divert_ProjectileCollision = value;
                break;
            case "onplayeroverlap":
                SelectedBlock.Data.Divert_PlayerOverlap = value;
                break;
            case "onanimationframe":
                SelectedBlock.Data.OnAnimationFrame = value;
                break;
            case "priority_tl":
                SelectedBlock.Data.Priority_TL = value.ToBool(false);
                break;
            case "priority_tr":
                SelectedBlock.Data.Priority_TR = value.ToBool(false);
                break;
            case "priority_bl":
                SelectedBlock.Data.Priority_BL = value.ToBool(false);
                break;
            case "priority_br":
                SelectedBlock.Data.Priority_BR = value.ToBool(false);
                break;
        }
        // Reached for any key once a block is selected, including keys no case handles, so those
        // still mark the block dirty and are passed on to base.SetValue.
        SelectedBlock.IsDirty = true;
        RefreshUI();
        base.SetValue(parameter, value); //Do default behaviors for things like comboboxes 
    }

    public override void DoAction(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "changeimage":
                if (SelectedBlock == null) return;
                // The image path is applied only inside the dialog callback, on whatever block is
                // selected when the callback runs.
                Functions.OpenImage("Select Image for Block",
                    (path) =>
                    {
                        SelectedBlock.Data.BlockImagePath = path;
                        SelectedBlock.IsDirty = true;
                        RefreshUI();
                    });
                return;
            case "newblock":
                Functions.OpenImage("Select Image for Block",
                    (blockPath) =>
                    {
                        NewBlock(new Block(), "New_block", SaveData.ProjectPath, blockPath);
                    });
                return;
            case "copyblock":
                if (SelectedBlock == null) return;
                // Copy hands back the new block's ID. That copy gets a bumped tileset ID, is
                // marked dirty and becomes the selection.
                SelectedBlock.Copy((value) =>
                {
                    Manager.Instance.BlockDictionary[value].Data.BumpTilesetID();
                    Manager.Instance.BlockDictionary[value].IsDirty = true;
                    SelectedBlockID = value;
                });
                break;
            case "renameblock":
                if (SelectedBlock == null) return;
                {
                    // The block is held in a local and deselected before the rename, and the
                    // callback then selects it again under the ID it receives.
                    var selectedBlock = SelectedBlock;
                    SelectedBlockID = null;
                    selectedBlock.Rename((value) => { SelectedBlockID = value; });
                }
                return;
            case "deleteblock":
                if (SelectedBlock == null) return;
                {
                    // Deletion is refused while any level still uses this block's TileID, and the
                    // name of that level is shown in a message whose callback does nothing.
                    var referencing = Manager.Instance.LevelsContainsTileID(SelectedBlock.Data.TileID, true);
                    if (referencing != null)
                    {
                        Singleton<OverlayManager>.Instance.Confirm("Error", "Cannont delete, block is still present in level " + referencing, () => { });
                        return;
                    }

                    //If we made it this far, the delete is allowed
                    var selectedBlock = SelectedBlock;
                    SelectedBlockID = null; //Deselect the block before deleting it so the save process doesn't think a block is still selected when it's not there.
                    selectedBlock.Delete();
                }
                break;
            case "editimage":
                if (SelectedBlock == null) return;
                Functions.EditWithExternalTool(SelectedBlock.ImagePath);
                break;
            case "findreferences":
                if (SelectedBlock == null) return;
                // Passes TileID + 257 when a tile is assigned and 0 otherwise, so TileID 5 gives
                // 262 and TileID -1 gives 0.
                Manager.ReferencesPopUp(SelectedBlock.ID, SelectedBlock.Data.TileID >= 0 ? SelectedBlock.Data.TileID + 257 : 0);
                break;
        }
    }

    private void NewBlock(Block newData, string header, string folderPath, string blockPath)
    {
        // The tileset ID is bumped before the save dialog opens, so a cancelled dialog still
        // leaves newData changed; that object is then discarded.
        newData.BumpTilesetID();
        StandaloneFileBrowser.SaveFilePanelAsync(header, folderPath, "new block", "block",
            (path) =>
            {
                // An empty or whitespace path means the dialog was cancelled, and then no file is
                // written.
                if (string.IsNullOrWhiteSpace(path)) return; //Operation Canceled

                newData.BlockImagePath = blockPath;

                File.WriteAllText(path, Functions.ToJSON(newData));
                // The new file is written to disk first and the data is then reloaded, so the
                // selection below can find the block in BlockDictionary.
                Manager.Instance.RefreshData();
                // The block's ID is taken from the saved file name, so ".../Lava.block" becomes
                // "Lava".
                SelectedBlockID = Path.GetFileNameWithoutExtension(path);
                RefreshUI();
            });
    }

    public void Cmd_DeleteAnimation()
    {
        if (SelectedBlock == null) return;
        // Unlike the deleteblock action, this makes no level-reference check, and it deletes
        // before deselecting. It then reloads the data so the removed entry leaves
        // BlockDictionary.
        SelectedBlock.Delete();
        SelectedBlockID = null;
        Manager.Instance.RefreshData();
    }
}
