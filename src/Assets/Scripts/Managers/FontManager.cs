/*
 * Drives the font editing screen, with two lists of font keys (ordinary fonts and number fonts)
 * taken from Manager.Instance's dictionaries, and at most one selection normally active at a time.
 * UI binders read and write the state through lowercased string parameters in GetValue and
 * SetValue, and fire commands through DoAction; anything unmatched falls through to the base
 * class. Arrow keys in Update step the current selection with wraparound. The "newfont" action
 * turns a TTF file into a PNG glyph sheet through a chain of prompts, then triggers a data refresh
 * so the new sheet can be picked up.
 */
using SFB;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Graphics = System.Drawing.Graphics;

public class FontManager : ManagerBase<FontManager>
{
    /// <summary>
    /// ResetView destroys every child under these two roots and recreates one row per dictionary
    /// key, so anything else parented here is lost on each rebuild.
    /// </summary>
    public Transform FontListRoot;
    public Transform NumberFontListRoot;
    /// <summary>
    /// Keys into FontDictionary and NumberFontDictionary. SetValue clears the other key whenever
    /// one is set, which keeps the two selections mutually exclusive.
    /// </summary>
    public string SelectedFontID;
    public string SelectedNumberFontID;
    /// <summary>
    /// An ordinary font selection takes priority here. The number-font branch only runs when no
    /// font resolves and SelectedNumberFontID is not null.
    /// </summary>
    void Update()
    {
        if (SelectedFont != null)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // A delta of -1 moves to the previous key in the dictionary's sorted order, and
                // wraps from the first key to the last.
                SelectedFontID = WrapSelection(SelectedFont, Manager.Instance.FontDictionary, -1);
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                SelectedFontID = WrapSelection(SelectedFont, Manager.Instance.FontDictionary, 1);
            }
        }
        else if (SelectedNumberFontID != null)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                SelectedNumberFontID = WrapSelection(SelectedNumberFont, Manager.Instance.NumberFontDictionary, -1);
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                SelectedNumberFontID = WrapSelection(SelectedNumberFont, Manager.Instance.NumberFontDictionary, 1);
            }
        }
    }
    /// <summary>
    /// Resolves the ID on every read. A blank ID, or one missing from the dictionary, yields null,
    /// because TryGetValue leaves data at its default.
    /// </summary>
    public FontContainer SelectedFont
    {
        get
        {
            if (string.IsNullOrWhiteSpace(SelectedFontID)) return null;
            FontContainer data; Manager.Instance.FontDictionary.TryGetValue(SelectedFontID, out data);
            return data;
        }
    }
    public NumberFontContainer SelectedNumberFont
    {
        get
        {
            if (string.IsNullOrWhiteSpace(SelectedNumberFontID)) return null;
            NumberFontContainer data; Manager.Instance.NumberFontDictionary.TryGetValue(SelectedNumberFontID, out data);
            return data;
        }
    }
    /// <summary>
    /// Rebuilds both lists sorted by key and then refreshes every bound control. It also runs from
    /// OnEnable and on each Manager refresh event.
    /// </summary>
    public override void ResetView()
    {
        Functions.DestroyChildren(FontListRoot);
        foreach (var item in Manager.Instance.FontDictionary.Keys.OrderBy(p => p))
        {
            var row = Instantiate(Manager.Instance.GenericListTemplate);
            row.transform.SetParent(FontListRoot, false);
            // The row ID is the string "SelectedFontID", which lowercases to the "selectedfontid"
            // case in GetValue and SetValue. That ties each row to this selection field.
            row.ID = nameof(SelectedFontID);
            row.Value = item;
        }
        Functions.DestroyChildren(NumberFontListRoot);
        foreach (var item in Manager.Instance.NumberFontDictionary.Keys.OrderBy(p => p))
        {
            var row = Instantiate(Manager.Instance.GenericListTemplate);
            row.transform.SetParent(NumberFontListRoot, false);
            row.ID = nameof(SelectedNumberFontID);
            row.Value = item;
        }
        RefreshUI();
    }
    public override string GetValue(string parameter)
    {
        // Parameters are matched case-insensitively by lowercasing them first. Unknown ones reach
        // the base GetValue, which throws.
        switch (parameter.ToLowerInvariant())
        {
            case "selectedfontid":
                return SelectedFontID;
            case "selectednumberfontid":
                return SelectedNumberFontID;
            // When both are somehow set, the ordinary font's image path wins over the number
            // font's.
            case "baseimage":
                if (SelectedFont != null) return SelectedFont.GetProjectRelativePath();
                else if (SelectedNumberFont != null) return SelectedNumberFont.GetProjectRelativePath();
                else return null;
            case "radix":
                if (SelectedNumberFont != null) return SelectedNumberFont.MetaData.Radix.ToString();
                else return null;
            // Unlike the other font properties, this yields the string "False" rather than null
            // when no font is selected.
            case "ismonospaced":
                if (SelectedFont != null) return SelectedFont.MetaData.IsMonoSpaced.ToString();
                else return false.ToString();
            case "lineheight":
                if (SelectedFont != null) return SelectedFont.MetaData.LineHeight.ToString();
                else return null;
            case "spacewidth":
                if (SelectedFont != null) return SelectedFont.MetaData.SpaceWidth.ToString();
                else return null;
            default:
                break;
        }
        return base.GetValue(parameter);
    }
    public override void SetValue(string parameter, string value)
    {
        // Every call ends with RefreshUI, even for unknown parameters. Those are then passed to
        // the base SetValue, which does nothing.
        switch (parameter.ToLowerInvariant())
        {
            case "selectedfontid":
                // The number-font ID is cleared first so that Update and GetValue treat the
                // ordinary font as the only selection.
                SelectedNumberFontID = null;
                SelectedFontID = value;
                break;
            case "selectednumberfontid":
                SelectedFontID = null;
                SelectedNumberFontID = value;
                break;
            case "radix":
                // Metadata edits write straight into the selected container's MetaData, then flag
                // the project as dirty so the change counts as unsaved.
                SelectedNumberFont.MetaData.Radix = value.ToInt();
                Manager.Instance.ProjectBase.IsDirty = true;
                break;
            case "lineheight":
                SelectedFont.MetaData.LineHeight = value.ToInt();
                Manager.Instance.ProjectBase.IsDirty = true;
                break;
            case "spacewidth":
                SelectedFont.MetaData.SpaceWidth = value.ToInt();
                Manager.Instance.ProjectBase.IsDirty = true;
                break;
            case "ismonospaced":
                SelectedFont.MetaData.IsMonoSpaced = value.ToBool();
                Manager.Instance.ProjectBase.IsDirty = true;
                break;
            default:
                break;
        }
        RefreshUI();
        base.SetValue(parameter, value);
    }
    /// <summary>
    /// Each known action returns directly. Only an unmatched parameter reaches the base DoAction,
    /// which throws.
    /// </summary>
    public override void DoAction(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "findreferencesfont":
                if (SelectedFont == null) return;
                Manager.ReferencesPopUp(SelectedFont.ID);
                return;
            case "findreferencesnumberfont":
                if (SelectedNumberFont == null) return;
                Manager.ReferencesPopUp(SelectedNumberFont.ID);
                return;
            case "newfont":
                // Chain of callbacks: pick a TTF file, then prompt for cell width, cell height and
                // pixel font size (defaults 16, 16 and 8). An empty path or any non-integer answer
                // ends the chain silently, with no file written.
                Functions.OpenFileFullPath("Select TTF (true type font) for import", delegate (string path)
                {
                    if (string.IsNullOrWhiteSpace(path)) return;
                    Singleton<OverlayManager>.Instance.Prompt("Cell width", "Width of each character cell", "16", delegate (string widthString)
                    {
                        int cellWidth;
                        if (!int.TryParse(widthString, out cellWidth))
                            return;
                        Singleton<OverlayManager>.Instance.Prompt("Cell height", "Height of each character cell", "16", delegate (string heightString)
                        {
                            int cellHeight;
                            if (!int.TryParse(heightString, out cellHeight))
                                return;
                            Singleton<OverlayManager>.Instance.Prompt("Font size", "Size of the font", "8", delegate (string sizeString)
                            {
                                int fontSize;
                                if (!int.TryParse(sizeString, out fontSize))
                                    return;
                                // Loads the chosen file into a private collection and takes the
                                // name of its first family. That name is used to decide between
                                // the installed family and the private one.
                                var pfc = new System.Drawing.Text.PrivateFontCollection();
                                pfc.AddFontFile(path);
                                var familyName = pfc.Families[0].Name;
                                // libgdiplus (Mono) draws a file's private family as empty boxes; the installed family of that name draws its glyphs
                                using (var font = FontFamily.Families.Any(f => f.Name == familyName) ? new System.Drawing.Font(familyName, fontSize, GraphicsUnit.Pixel) : new System.Drawing.Font(new FontFamily(familyName, pfc), fontSize, GraphicsUnit.Pixel))
                                using (var bm = new System.Drawing.Bitmap(cellWidth * 32, cellHeight * 7))
                                using (var g = Graphics.FromImage(bm))
                                {
                                    // SingleBitPerPixelGridFit draws text without anti-aliasing,
                                    // so glyph pixels stay hard-edged. SmoothingMode only affects
                                    // shapes, not text.
                                    g.SmoothingMode = SmoothingMode.AntiAlias;
                                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                                    // Code points 33 to 223 are laid out 32 per row, and space
                                    // (32) is never drawn. For example, 33 lands at row 0, column
                                    // 1; 64 at row 1, column 0; and 223 at row 5, column 31.
                                    for (int i = 33; i < 224; i++)
                                    {
                                        int row = (i - 32) / 32;
                                        int col = i % 32;
                                        g.DrawString(Convert.ToChar(i).ToString(), font, Brushes.White, new Rectangle(col * cellWidth, row * cellHeight, cellWidth, cellHeight));
                                    }
                                    // An empty save path means the dialog was cancelled. After
                                    // saving, RefreshData reloads the project data.
                                    StandaloneFileBrowser.SaveFilePanelAsync("Save font", SaveData.ProjectPath, "new_font", "font.png", delegate (string savePath)
                                    {
                                        if (string.IsNullOrWhiteSpace(savePath)) return;
                                        bm.Save(savePath);
                                        Manager.Instance.RefreshData();
                                    });
                                }
                            }, null);
                        }, null);
                    }, null);
                }, "ttf", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                return;
            case "copyfont":
                // Once the copy exists, its new ID becomes the selection and both lists are
                // rebuilt so the copy appears.
                SelectedFont.Copy(delegate (string newid)
                {
                    SelectedFontID = newid;
                    ResetView();
                });
                return;
            case "renamefont":
                // The old ID is captured before Rename, so the callback still knows the key the
                // font's settings are stored under.
                var oldFontID = SelectedFont.ID;
                SelectedFont.Rename(delegate (string newid)
                {
                    var fontMetaData = Manager.Instance.ProjectBase.Data.FontMetaData;
                    // Moves the settings entry from the old key to the new one and marks the
                    // project dirty. When no entry exists, nothing moves, but the selection still
                    // follows the new ID.
                    if (fontMetaData.TryGetValue(oldFontID, out var fontSettings) && fontMetaData.Remove(oldFontID))
                    {
                        fontMetaData[newid] = fontSettings;
                        Manager.Instance.ProjectBase.IsDirty = true;
                    }
                    SelectedFontID = newid;
                    ResetView();
                });
                return;
            case "deletefont":
                SelectedFont.Delete();
                return;
            case "editfont":
                SelectedFont.EditWithExternalTool();
                return;
            case "copynumberfont":
                SelectedNumberFont.Copy(delegate (string newid)
                {
                    SelectedNumberFontID = newid;
                    ResetView();
                });
                return;
            case "renamenumberfont":
                // Same flow as "renamefont", applied to the number font and its NumberFontMetaData
                // entry.
                var oldNumberFontID = SelectedNumberFont.ID;
                SelectedNumberFont.Rename(delegate (string newid)
                {
                    var numberFontMetaData = Manager.Instance.ProjectBase.Data.NumberFontMetaData;
                    if (numberFontMetaData.TryGetValue(oldNumberFontID, out var numberFontSettings) && numberFontMetaData.Remove(oldNumberFontID))
                    {
                        numberFontMetaData[newid] = numberFontSettings;
                        Manager.Instance.ProjectBase.IsDirty = true;
                    }
                    SelectedNumberFontID = newid;
                    ResetView();
                });
                return;
            case "deletenumberfont":
                SelectedNumberFont.Delete();
                return;
            case "editnumberfont":
                SelectedNumberFont.EditWithExternalTool();
                return;
            default:
                break;
        }
        base.DoAction(parameter);
    }
}
