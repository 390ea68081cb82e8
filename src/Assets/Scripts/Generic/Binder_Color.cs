/*
 * Colours the Image on the same object from the bound value read as an HTML colour, using white
 * when parsing fails and Alpha for opacity.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class Binder_Color : Binder_Base
{
    public int Alpha = 255;
    public override void RefreshUI()
    {
        var col = System.Drawing.Color.White;
        try
        {
            col = System.Drawing.ColorTranslator.FromHtml(BoundValue);
        }
        catch (Exception)
        {
        }
        GetComponent<UnityEngine.UI.Image>().color = new UnityEngine.Color32(col.R, col.G, col.B, (byte)Alpha);
    }
}
