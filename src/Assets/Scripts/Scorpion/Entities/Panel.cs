/*
 * Holds one panel's settings: fades, talkpad, indicators, options, HUD elements, per-platform
 * palette ranges and parallax slices. Repair upgrades loaded data in place. It fixes font and
 * sound references, moves obsolete fields into their current homes, steps DataVersion through each
 * migration in turn, normalises the slices and reports whether anything changed. Several
 * write-through properties with private getters forward into MegaDrivePaletteLines, so flat values
 * from older data land in the collection. FixPanelSlices is shared by Repair and
 * IsHighPriorityAtLine, and the line lookup relies on the slice order it sets.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Scorpion.Entities
{
    public class Panel : IRepairable
    {
        /// <summary>
        /// Version of the stored layout; Repair raises it step by step up to 6.
        /// </summary>
        public int DataVersion;

        public int FirstCopper;
        public bool Copper24;
        public int FadeInFrames;
        public int FadeOutFrames;
        public bool FadeInMusic;
        public bool FadeOutMusic;

        public string TalkpadFont;
        /// <summary>
        /// Default starting lines: 3 for Mega Drive, 14 for Neo Geo.
        /// </summary>
        public PaletteLineCollection MegaDrivePaletteLines = new PaletteLineCollection(3);
        public PaletteLineCollection NeoGeoPaletteLines = new PaletteLineCollection(14);
        public int TalkpadX;
        public int TalkpadY;
        public int TalkpadWidth = 8;
        public int TalkpadHeight = 8;

        public string PanelImagePath;
        public string FireIndicatorPath;
        public string ChoiceIndicatorPath;
        public int FireIndicatorX;
        public int FireIndicatorY;

        public PanelSlot PanelSlot;
        public string PanelOptionSound;
        /// <summary>
        /// Legacy field: Repair copies a non-empty value into PanelOptionSound and clears it.
        /// </summary>
        public string PanelOptionSoundMD { private get; set; }
        public bool OverlapsGameView;
        public bool OverrideGamePalette = true;
        public int CenterAdjust_MegaDrive;
        /// <summary>
        /// Legacy value that Repair uses to fill any of the keys 0 to 3 missing from
        /// CenterAdjustments.
        /// </summary>
        public int CenterAdjust { private get; set; }
        public List<PanelOption> Options = new List<PanelOption>();
        public List<PanelElement> Elements = new List<PanelElement>();
        public GraphicModes GFXMode = GraphicModes.BP5;

        /// <summary>
        /// The line height of the talkpad font for this panel.
        /// Overrides font value. Obsolete.
        /// </summary>
        public int TalkpadLineHeight { private get; set; }
        /// <summary>
        /// The line space width of the talkpad font for this panel.
        /// Overrides font value. Obsolete
        /// </summary>
        public int TalkpadSpaceWidth { private get; set; }

        /// <summary>
        /// Like the five properties after it, this only writes into MegaDrivePaletteLines; the
        /// private getter keeps it out of normal reads.
        /// </summary>
        public int PaletteLines_MegaDrive
        {
            private get { return MegaDrivePaletteLines.Total; }
            set { MegaDrivePaletteLines.Total = value; }
        }

        public int StartingPaletteLine_MegaDrive
        {
            private get { return MegaDrivePaletteLines.Start; }
            set { MegaDrivePaletteLines.Start = value; }
        }

        public int TalkpadPalLine
        {
            private get { return MegaDrivePaletteLines.Talkpad; }
            set { MegaDrivePaletteLines.Talkpad = value; }
        }

        public int FireIndicatorPalLine
        {
            private get { return MegaDrivePaletteLines.FireIndicator; }
            set { MegaDrivePaletteLines.FireIndicator = value; }
        }

        public int ChoiceIndicatorPalLine
        {
            private get { return MegaDrivePaletteLines.ChoiceIndicator; }
            set { MegaDrivePaletteLines.ChoiceIndicator = value; }
        }

        public int NumberFontPaletteLine
        {
            private get { return MegaDrivePaletteLines.NumberFont; }
            set { MegaDrivePaletteLines.NumberFont = value; }
        }

        /// <summary>
        /// Repair guarantees that keys 0 to 3 exist.
        /// </summary>
        public Dictionary<int, int> CenterAdjustments = new Dictionary<int, int>();

        public double ParallaxMultiplierX = 0.5;
        public double ParallaxMultiplierY;
        public string OnType;
        public bool IsRightAligned;
        public int Gap = 4;
        public MarsRenderModes MarsRenderMode = MarsRenderModes.ForegroundAlpha16bit;
        public int MDPlane = 1;

        public List<PanelSlice> PanelSlices = new List<PanelSlice>();

        /// <summary>
        /// 8 only for Mega Drive parallax in Tile mode, otherwise 1.
        /// </summary>
        public int ParallaxLineDivisions => this.PanelSlot == PanelSlot.Parallax_MD && SliceMode == MD_SliceModes.Tile ? 8 : 1;
        public MD_SliceModes SliceMode;
        public string ParallaxOverlayPath;

        /// <summary>
        /// Converts old cloud slices, then makes sure the slot's slice rules hold and sorts the
        /// slices by top.
        /// </summary>
        public void FixPanelSlices()
        {
            // Fix v1 panels
            foreach (var oldSlice in PanelSlices.Where(p => p.IsCloud))
            {
                // The cloud flag from old data becomes the Amiga slice mode and is cleared, so
                // this runs once per slice.
                oldSlice.AmigaSliceMode = AmigaParallaxSliceModes.Cloud;
                oldSlice.IsCloud = false;
            }
            
            if (this.PanelSlot == PanelSlot.Parallax_MD)
            {
                // Fix missing Top slice
                if (PanelSlices.Any(p => p.GetTop(this) == 0) == false)
                {
                    // When no slice starts at top 0, a new one is put first and the method returns
                    // without sorting on this call.
                    PanelSlices.Insert(0, new PanelSlice());
                    return;
                }
            }
            else if (this.PanelSlot == PanelSlot.AmigaSpriteParallax)
            {
                // Require at least one slice
                if (PanelSlices.Count == 0)
                {
                    // Amiga sprite parallax needs at least one slice; a fresh one is added and the
                    // method returns.
                    PanelSlices.Add(new PanelSlice());
                    return;
                }
            }
            // Sort
            PanelSlices.Sort(SortPanelSlices);
        }

        private int SortPanelSlices(PanelSlice x, PanelSlice y)
        {
            // Ascending by top, with each top computed against this panel.
            return x.GetTop(this) - y.GetTop(this);
        }

        public bool Repair(IContainerBase containerBase)
        {
            // The container must be a PanelContainer; it is pointed at this panel before the path
            // fixes below run.
            PanelContainer panelContainer = containerBase as PanelContainer;
            panelContainer.Data = this;
            bool wasRepaired = false;
            // FixSymbolReference may rewrite the name and sets wasRepaired through the ref
            // argument.
            TalkpadFont = Functions.FixSymbolReference<FontContainer>(TalkpadFont, ref wasRepaired, Manager.Instance.FontDictionary);

            if (Functions.IsNoneOrEmpty(PanelOptionSoundMD) == false)
            {
                PanelOptionSound = PanelOptionSoundMD;
                PanelOptionSoundMD = null;
                wasRepaired = true;
            }

            foreach (var element in Elements)
            {
                element.NumberFont = Functions.FixSymbolReference<NumberFontContainer>(element.NumberFont, ref wasRepaired, Manager.Instance.NumberFontDictionary);
                element.Font = Functions.FixSymbolReference<FontContainer>(element.Font, ref wasRepaired, Manager.Instance.FontDictionary);
            }
            if (string.IsNullOrWhiteSpace(PanelOptionSound))
            {
                // A blank sound becomes "none", so later code sees an explicit value.
                PanelOptionSound = "none";
                wasRepaired = true;
            }
            for (int i = 0; i < 4; i++)
            {
                // Each of the keys 0 to 3 that is missing gets CenterAdjust; existing values are
                // kept.
                if (CenterAdjustments.ContainsKey(i) == false)
                {
                    CenterAdjustments[i] = CenterAdjust;
                    wasRepaired = true;      
                }
            }

            if (DataVersion == 0)
            {
                // Version 0 to 1 drops options with no icon; looping over a copy lets items be
                // removed from the list being checked.
                foreach (var option in Options.ToArray())
                {
                    if (string.IsNullOrWhiteSpace(option.OptionIconPath)) Options.Remove(option);
                }

                DataVersion = 1;
                wasRepaired = true;
            }
            if (DataVersion == 1)
            {
                // Version 1 to 2 drops elements with no bound variable. These steps chain, so a
                // version 0 panel runs every migration in one call.
                foreach (var element in Elements.ToArray())
                {
                    if (string.IsNullOrWhiteSpace(element.Variable)) Elements.Remove(element);
                }

                DataVersion = 2;
                wasRepaired = true;
            }
            // Obsolete talkpad metrics move into the font's metadata, and the project is marked
            // dirty because the font changed. When the named font is not found the values are
            // still cleared; with no font name nothing changes.
            if (TalkpadLineHeight > 0 || TalkpadSpaceWidth > 0)
            {
                if (string.IsNullOrWhiteSpace(TalkpadFont) == false)
                {
                    if (Manager.Instance.FontDictionary.ContainsKey(TalkpadFont))
                    {
                        var metadata = Manager.Instance.FontDictionary[TalkpadFont].MetaData;
                        metadata.LineHeight = TalkpadLineHeight;
                        metadata.SpaceWidth = TalkpadSpaceWidth;
                        Manager.Instance.ProjectBase.IsDirty = true;
                    }
                    TalkpadLineHeight = 0;
                    TalkpadSpaceWidth = 0;
                    wasRepaired = true;
                }
            }
            // Versions 2 and 3 both enter here; each later check uses <=, so any older panel also
            // passes through the steps after it.
            if (DataVersion <= 3)
            {
                FireIndicatorPath = panelContainer.FixOldChildPath(FireIndicatorPath);
                DataVersion = 4;
                wasRepaired = true;
            }
            if (DataVersion <= 4)
            {
                ChoiceIndicatorPath = panelContainer.FixOldChildPath(ChoiceIndicatorPath);
                DataVersion = 5;
                wasRepaired = true;
            }
            if (DataVersion <= 5)
            {
                // Version 5 to 6 applies the same path fix to the panel image and to every element
                // and option image.
                PanelImagePath = panelContainer.FixOldChildPath(PanelImagePath);
                foreach (var element in Elements)
                {
                    element.CounterImage1 = panelContainer.FixOldChildPath(element.CounterImage1);
                    element.BarImage = panelContainer.FixOldChildPath(element.BarImage);
                }
                foreach (var option in Options)
                {
                    option.OptionIconPath = panelContainer.FixOldChildPath(option.OptionIconPath);
                }
                DataVersion = 6;
                wasRepaired = true;
            }
            // Slices are normalised on every repair, but that alone does not set wasRepaired.
            FixPanelSlices();
            return wasRepaired;
        }

        internal bool IsHighPriorityAtLine(int yoffset)
        {
            // Only Mega Drive parallax panels vary by line; every other slot reports high
            // priority.
            if (this.PanelSlot != PanelSlot.Parallax_MD) return true;
            // Checked before FixPanelSlices, so an empty list returns false without a slice being
            // inserted.
            if (PanelSlices.Count == 0) return false;
            // May insert or sort slices, changing the list as a side effect of this query.
            FixPanelSlices();
            for (int i = 0; i < PanelSlices.Count - 1; i++)
            {
                var top = PanelSlices[i].Top;
                var bottom = PanelSlices[i + 1].Top;
                if (yoffset >= top && yoffset < bottom)
                {
                    return PanelSlices[i].IsForeground;
                }
            }
            // Lines at or past the last Top, such as 200 in that example, use the last slice.
            return PanelSlices[PanelSlices.Count - 1].IsForeground;
        }


    }
}
