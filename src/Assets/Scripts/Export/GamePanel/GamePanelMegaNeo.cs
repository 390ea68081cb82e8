/*
 * Holds the export steps shared by the Mega Drive and Neo Geo panels. Initialise checks the image
 * size and splits the palette into 16-colour lines with one lookup dictionary per line. It also
 * builds the Scorpion_Panel_MD header and converts options, elements, the talkpad and the
 * indicators, loading their images through the subclass's GetDataTable. A subclass's Export then
 * appends its graphics, calls AddNameTableBytes, AddElementBytes and AddOptionBytes with offsets
 * chained from the earlier section sizes, and calls InsertHeader last, so the header at offset 0
 * holds the final offsets. All lists only grow, so Initialise runs once per instance.
 */
using Assets.Scripts.Compiler;
using Assets.Scripts.VM;

using BigGustave;

using CaldaZa;

using Scorpion.Entities;
using Scorpion.Export;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using static Scorpion.Entities.PanelElement;

namespace Assets.Scripts.Export.GamePanel
{
    public abstract class GamePanelMegaNeo<T>: GamePanel<T> where T : Compiler_MegaNeo
    {
        /// <summary>
        /// NumOfPaletteLines lists of exactly 16 colours each, padded with black past the end of
        /// Palette.
        /// </summary>
        protected List<List<Color>> Palettes = new();
        /// <summary>
        /// One BP4 dictionary per palette line; GetPaletteDictionary indexes it relative to the
        /// container's first palette line.
        /// </summary>
        List<PaletteDictionary> PaletteDictionaries = new();
        /// <summary>
        /// Maps colours across the whole palette in the subclass's GFX mode and is used to read the
        /// panel bitmap itself.
        /// </summary>
        protected PaletteDictionary BasePaletteDict;
        protected List<Scorpion_Panel_Option> Options = new();
        protected List<Scorpion_Panel_Element> Elements = new();
        /// <summary>
        /// Created in Initialise, so no other member can touch it before that call; serialised last
        /// by InsertHeader.
        /// </summary>
        protected Scorpion_Panel_MD Panel;

        /// <summary>
        /// The final output. The four byte lists below are sections that get appended to it in the
        /// order each subclass's Export chooses.
        /// </summary>
        protected List<byte> OutBytes = new();
        protected List<byte> NameTableBytes = new();
        protected List<byte> OptionBytes = new();
        protected List<byte> ElementBytes = new();

        protected abstract Compilers CompilerType { get; }

        /// <summary>
        /// How many palette lines there are for this GFX mode
        /// </summary>
        protected abstract int NumOfPaletteLines { get; }
        protected abstract Scorpion.Entities.GraphicModes PaletteLineGFXMode { get; }

        /// <summary>
        /// Tile index of the first name in the name table
        /// </summary>
        protected abstract int TileBase { get; }

        /// <summary>
        /// VDP address the last panel is pointed to, beginning of the area the engine will write to
        /// </summary>
        protected abstract int NameTableAddress { get; }

        /// <summary>
        /// Width of a name table slot
        /// </summary>
        protected abstract int NameTableDeltaX { get; }

        /// <summary>
        /// Height of a name table slot
        /// </summary>
        protected abstract int NameTableDeltaY { get; }

        protected PaletteDictionary GetPaletteDictionary(int paletteLine)
        {
            return PaletteDictionaries[paletteLine - Container.GetPaletteLines(CompilerType).Start];
        }

        /// <summary>
        /// Must run before any Add*Bytes call or InsertHeader, because it creates Panel and fills
        /// the option, element and palette lists they read.
        /// </summary>
        protected void Initialise()
        {
            // Everything is laid out in 8x8 cells, so both dimensions must divide by 8.
            if ((Bitmap.Width % 8) != 0)
            {
                throw new SimpleException(Container.ID + " image width is not a multiple of 8");
            }

            if ((Bitmap.Height % 8) != 0)
            {
                throw new SimpleException(Container.ID + " image height is not a multiple of 8");
            }

            BasePaletteDict = Functions_Drawing.GetPaletteDict(Palette, PaletteLineGFXMode, false, 0);

            for (int i = 0; i < NumOfPaletteLines; ++i)
            {
                Palettes.Add(new List<Color>());
                for (int j = 0; j < 16; ++j)
                {
                    int currentColorIndex = (i * 16) + j;
                    if (currentColorIndex < Palette.Count)
                    {
                        Palettes[i].Add(Palette[currentColorIndex]);
                    }
                    else
                    {
                        Palettes[i].Add(Color.Black);
                    }
                }

                PaletteDictionaries.Add(Functions_Drawing.GetPaletteDict(Palettes[i], Scorpion.Entities.GraphicModes.BP4, false, 0));
            }

            // The number font and talkpad modifiers are built with high priority, which only
            // affects the Mega Drive encoding.
            Panel = new Scorpion_Panel_MD
            {
                Interface = new Scorpion_Interface(),
                Id = (ushort)NumericID,
                ImgFadeIn = (ushort)Data.FadeInFrames,
                ImgFadeOut = (ushort)Container.SuggestedFadeOutFrames,
                NumberFontPalLine = (ushort)ConvertPalLine(Container.GetPaletteLines(CompilerType).NumberFont, true),
                OptionSound = (ushort)GameSound.Get(Container.SuggestedOptionSound),
                Slot = (ushort)Data.PanelSlot,
                AlignRight = (BlitzByte)Data.IsRightAligned,
                ParallaxX = (sbyte)Data.ParallaxMultiplierX,
                ParallaxY = (sbyte)Data.ParallaxMultiplierY,
                FadeInMusic = (BlitzByte)Data.FadeInMusic,
                FadeOutMusic = (BlitzByte)Data.FadeOutMusic,

                FireIndicator = new Scorpion_Panel_Icon(),
                Talkpad = new PrintableArea
                {
                    Modifier = (ushort)ConvertPalLine(Container.GetPaletteLines(CompilerType).Talkpad, true),
                    Address = NameTableAddress,
                    XDelta = NameTableDeltaX,
                    YDelta = NameTableDeltaY,
                    CharacterWidth = 1,
                    LineHeight = 1,
                    OnType = VM_Label.TryGetOffsetSafe(Data.OnType, $"On type event for talkpad {Container.ID}")
                },
            };

            Panel.Interface.Width = (ushort)Bitmap.Width;
            Panel.Interface.Height = (ushort)Bitmap.Height;
            // The header's colour range is only set when the panel overrides the game palette;
            // with a start of 1 and a total of 2 it covers colours 16 to 47.
            if (Data.OverrideGamePalette)
            {
                Panel.Interface.FirstColor = (ushort)(Container.GetPaletteLines(CompilerType).Start * 16);
                Panel.Interface.TotalColors = (ushort)(Container.GetPaletteLines(CompilerType).Total * 16);
            }
            // Every palette colour is copied into the header's R, G and B arrays at index line *
            // 16 + position.
            for (int i = 0; i < Palettes.Count; ++i)
            {
                for (int j = 0; j < Palettes[i].Count; ++j)
                {
                    int palIndex = (i * 16) + j;
                    Panel.Interface.R[palIndex] = Palettes[i][j].R;
                    Panel.Interface.G[palIndex] = Palettes[i][j].G;
                    Panel.Interface.B[palIndex] = Palettes[i][j].B;
                }
            }

            // The talkpad font is requested first, and the returned Bob is not used.
            _ = RequestFont(Data.TalkpadFont, Container.GetPaletteLines(CompilerType).Talkpad);

            // Option icons are always loaded as high-priority images, using the option's own
            // palette line and column count.
            for (int i = 0; i < Data.Options.Count; ++i)
            {
                PanelOption panelOption = Data.Options[i];
                Scorpion_Panel_Option scorpionOption = ConstructOption(panelOption, i, 8);
                scorpionOption.Icon = AppendImage_MD(Container.GetChildPath(panelOption.OptionIconPath), panelOption.GetPaletteLine(Container, CompilerType), panelOption.Columns, true);
                ++Panel.OptionCount;

                Options.Add(scorpionOption);
            }

            // The element type code is only set inside the cases, so Text and Digits elements
            // without a font keep whatever ConstructElement set.
            foreach (PanelElement panelElement in Data.Elements)
            {
                Scorpion_Panel_Element scorpionElement = ConstructElement(panelElement, Compilers.megadrive);

                switch (panelElement.PanelElementType)
                {
                    default:
                        break;
                    case PanelElementTypes.Text:
                        if (!String.IsNullOrWhiteSpace(panelElement.Font))
                        {
                            scorpionElement.PanelElementType = (ushort)panelElement.PanelElementType;
                            scorpionElement.Image = RequestFont(panelElement.Font, panelElement.GetPaletteLine(Container, CompilerType));
                            scorpionElement.Digits = panelElement.MaxValue;
                        }
                        break;
                    case PanelElementTypes.Digits:
                        if (!String.IsNullOrWhiteSpace(panelElement.NumberFont))
                        {
                            NumberFontContainer numberFont = Singleton<Manager>.Instance.NumberFontDictionary[panelElement.NumberFont];
                            scorpionElement.Image = RequestNumberFont(panelElement.NumberFont, panelElement.GetPaletteLine(Container, CompilerType));
                            scorpionElement.PanelElementType = (ushort)panelElement.PanelElementType;
                            scorpionElement.Radix = (ushort)numberFont.MetaData.Radix;

                            SetElementDigits(panelElement, scorpionElement, numberFont);
                        }
                        break;
                    case PanelElementTypes.Counter:
                        scorpionElement.PanelElementType = (ushort)panelElement.PanelElementType;
                        scorpionElement.Image = AppendImage_MD(Container.GetChildPath(panelElement.CounterImage1), panelElement.GetPaletteLine(Container, CompilerType), panelElement.CounterDivisions, panelElement.IsHighPriority);
                        // The counter's width in cells is MaxValue times one division's share of
                        // the image width. For example, an image 12 cells wide with 4 divisions
                        // and MaxValue 5 gives 15.
                        scorpionElement.Width = (ushort)(scorpionElement.MaxValue * scorpionElement.Image.Width / panelElement.CounterDivisions);
                        scorpionElement.Height = scorpionElement.Image.Height;
                        scorpionElement.Radix = (ushort)panelElement.CounterDivisions;
                        SetRestoreWidthAndStart(scorpionElement);
                        break;
                    case PanelElementTypes.Bar:
                        scorpionElement.PanelElementType = (ushort)panelElement.PanelElementType;
                        scorpionElement.Image = AppendImage_MD(Container.GetChildPath(panelElement.BarImage), panelElement.GetPaletteLine(Container, CompilerType), 1, panelElement.IsHighPriority);
                        scorpionElement.Width = scorpionElement.Image.Width;
                        scorpionElement.Height = scorpionElement.Image.Height;
                        SetRestoreWidthAndStart(scorpionElement);
                        break;
                }

                FinishSettingElement(panelElement, scorpionElement);

                ++Panel.ElementCount;

                Elements.Add(scorpionElement);
            }

            // Talkpad and fire indicator positions are converted from pixels to cells.
            if (Container.HasTalkpad(true))
            {
                Panel.Talkpad.X = (ushort)(Container.TalkpadX / 8);
                Panel.Talkpad.Y = (ushort)(Container.TalkpadY / 8);
                Panel.Talkpad.Width = (ushort)(Container.TalkpadWidth / 8);
                Panel.Talkpad.Height = (ushort)(Container.TalkpadHeight / 8);
            }

            if (File.Exists(Container.FireIndicatorPath))
            {
                Panel.FireIndicator.X = (ushort)(Container.FireIndicatorX / 8);
                Panel.FireIndicator.Y = (ushort)(Container.FireIndicatorY / 8);
                Panel.FireIndicator.Bob = AppendImage_MD(Container.FireIndicatorPath, Container.GetPaletteLines(CompilerType).FireIndicator, 1, true);
            }

            if (File.Exists(Container.ChoiceIndicatorPath))
            {
                Panel.ChoiceIndicator = AppendImage_MD(Container.ChoiceIndicatorPath, Container.GetPaletteLines(CompilerType).ChoiceIndicator, 1, true);
            }

            // Only Top and Bottom slots move the talkpad's start address. Right alignment steps
            // back by the panel's width in cells times two bytes (320 pixels gives 80 bytes).
            // Bottom alignment steps back by its height in cells times the row stride (64 pixels
            // with stride 128 gives 1024).
            if (Data.PanelSlot is PanelSlot.Top or PanelSlot.Bottom)
            {
                if (Data.IsRightAligned)
                {
                    Panel.Talkpad.AlignRight = (BlitzByte)Data.IsRightAligned;
                    Panel.Talkpad.Address -= (Bitmap.Width / 8) * 2;
                }
                if (Data.PanelSlot is PanelSlot.Bottom)
                {
                    Panel.Talkpad.AlignBottom = (BlitzByte)true;
                    Panel.Talkpad.Address -= (Bitmap.Height / 8) * NameTableDeltaY;
                }
            }
        }

        /// <summary>
        /// The restore area starts as exactly the element's own horizontal span.
        /// </summary>
        void SetRestoreWidthAndStart(Scorpion_Panel_Element scorpionElement)
        {
            scorpionElement.RestoreStart = scorpionElement.X;
            scorpionElement.RestoreWidth = scorpionElement.Width;
        }

        protected abstract int ConvertPalLine(int palLine, bool isHighPriority);

        /// <summary>
        /// TileBase is added to each icon's tile reference here, so this must be called once the
        /// pattern count is final. Each option is serialised at the fixed Scorpion_Panel_Option
        /// size.
        /// </summary>
        protected void AddOptionBytes(int offset)
        {
            Panel.OptionOffset = offset;
            foreach (Scorpion_Panel_Option scorpionOption in Options)
            {
                scorpionOption.Icon.DataTable += TileBase;
                OptionBytes.AddRange(Functions.GetBytes(scorpionOption, Scorpion_Panel_Option.SizeOf));
            }

            OutBytes.AddRange(OptionBytes);
        }

        /// <summary>
        /// Each element's image reference gets TileBase. Before it is serialised at a fixed size,
        /// it is passed through CompareRestoreArea with every element before it.
        /// </summary>
        protected void AddElementBytes(int offset)
        {
            Panel.ElementOffset = offset;
            for (int i = 0; i < Elements.Count; ++i)
            {
                Elements[i].Image.DataTable += TileBase;

                for (int j = 0; j < i; ++j)
                {
                    CompareRestoreArea(Elements[i], Elements[j]);
                }

                ElementBytes.AddRange(Functions.GetBytes(Elements[i], Scorpion_Panel_Element.SizeOf));
            }

            OutBytes.AddRange(ElementBytes);
        }

        /// <summary>
        /// Width is given in cells per column frame, rounded up: an image 36 pixels wide with 2
        /// columns gives 18 pixels, which is 3 cells. The tile reference combines the start index
        /// from GetDataTable with the palette and priority bits.
        /// </summary>
        protected Scorpion_Panel_Bob AppendImage_MD(string path, int paletteLine, int columns, bool isHighPriority)
        {
            PaletteDictionary paletteDictionary = GetPaletteDictionary(paletteLine);

            var bm = Functions_Drawing.LoadPng(path);
            return new Scorpion_Panel_Bob
            {
                Width = (ushort)(((bm.Width / columns) + 7) / 8),
                Height = (ushort)((bm.Height + 7) / 8),
                DataTable = GetDataTable(bm, paletteDictionary, columns) | ConvertPalLine(paletteLine, isHighPriority),
            };
        }

        /// <summary>
        /// Prepends the header; it is called last so that every offset and count in Panel is
        /// already set.
        /// </summary>
        protected void InsertHeader()
        {
            OutBytes.InsertRange(0, Functions.GetBytes(Panel, Scorpion_Panel_MD.SizeOf));
        }

        /// <summary>
        /// Stores the name table's byte offset inside the output blob in the header. This is
        /// separate from the NameTableAddress property, which gives where the engine writes it.
        /// </summary>
        protected void AddNameTableBytes(int offset)
        {
            Panel.NameTableAddress = offset;
            OutBytes.AddRange(NameTableBytes);
        }

        protected abstract int GetDataTable(Png bm, PaletteDictionary paletteDictionary, int columns);
        protected abstract Scorpion_Panel_Bob RequestNumberFont(string numberFont, int paletteLine);

        protected abstract Scorpion_Panel_Bob RequestFont(string font, int paletteLine);

    }
}
