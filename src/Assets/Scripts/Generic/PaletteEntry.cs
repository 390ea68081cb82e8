using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One colour of the project palette
/// </summary>
public class PaletteEntry : Binder_Base
{
    /// <summary>
    /// The project palette, loaded when first needed (null after the project is reloaded)
    /// </summary>
    public static List<System.Drawing.Color> Palette;
    public int Index;

    public override void RefreshUI()
    {
        if (Palette == null)
        {
            Palette = new List<System.Drawing.Color>();
            if (ProjectManager.ProjectContainer != null && File.Exists(ProjectManager.ProjectPalettePath))
            {
                Palette.LoadPalette(ProjectManager.ProjectPalettePath);
            }
        }
        var image = GetComponent<Image>();
        image.enabled = Index < Palette.Count;
        if (image.enabled)
        {
            var col = Palette[Index];
            image.color = new Color32(col.R, col.G, col.B, 255);
        }
    }
}
