/*
 * Turns an Amiga panel image plus its options, elements, talkpad font, indicators and copper
 * colours into the byte blocks the Amiga build loads. Export picks a path: background slots go
 * through ExportBackground, which builds a map background header, per-line copper data and, for
 * sprite parallax, a separate bank of sprite strip data; every other slot produces a panel header
 * followed by options, elements, copper rainbow and character table. Graphics are converted by
 * AppendImage and AppendCharacter into a shared shapeBytes list that the caller receives through
 * the out parameter, and every structure refers into it through the values FindOrAddRange returns.
 * Vertical sizes and positions are multiplied by the bitplane depth throughout, so heights stored
 * in bobs and the checks against them must stay in step.
 */
using BigGustave;
using CaldaZa;
using Scorpion.Entities;
using Scorpion.Export;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Assets.Scripts.Compiler;
using Assets.Scripts.VM;
using System.IO;
using Assets.Scripts.Entities;
using System.Drawing.Imaging;
using Assets.Scripts.Containers.ContainerInterfaces;

namespace Assets.Scripts.Export.GamePanel
{
    /// <summary>
    /// Panel exporter for the Amiga compiler; the base GamePanel supplies Container, Data, Bitmap,
    /// BitmapCopper, Palette, Key and NumericID used below.
    /// </summary>
    public class GamePanelAmiga : GamePanel<Compiler_Amiga>
    {
        /// <summary>
        /// Estimated memory footprint of this panel's image data, computed from the bitmap size
        /// rather than from exported bytes.
        /// </summary>
        public int MemorySize
        {
            get
            {
                if (Container.Data.PanelSlot == PanelSlot.AmigaSpritePanel)
                {
                    // Sprite panel: the image is cut into columns of SpriteWidth pixels. Example
                    // with SpriteWidth 16, a 64x100 bitmap: gap 4, 4 objects, (16*100/4 + 4) * 4 *
                    // 2 = 3232 bytes.
                    var w = ProjectManager.ProjectContainer.Data.SpriteWidth;
                    var horizGapSpace = w / 4;
                    var objects = Bitmap.Width / w;
                    return (w * Bitmap.Height / 4 + horizGapSpace) * objects * 2;
                }

                // Planar image: depth times pixel count, divided by 8 bits per byte. Example: 5
                // bitplanes at 320x256 gives 5*320*256/8 = 51200 bytes.
                return Functions_Drawing.BPDepth(Container.Data.GFXMode) * Bitmap.Width * Bitmap.Height / 8;
            }
        }

        /// <summary>
        /// Returns the panel block and hands the graphics block back through shapeBytes; for
        /// background slots shapeBytes is null and the returned bytes are the map background
        /// instead.
        /// </summary>
        public override List<byte> Export(out List<byte> shapeBytes)
        {
            if (Functions.IsAmigaBackground(Container.Data.PanelSlot))
            {
                shapeBytes = null;
                return ExportBackground();
            }

            // Palette lookup and bitplane depth are shared by every image conversion below, so all
            // graphics in this panel use the same colour mapping.
            var paletteDictionary = Functions_Drawing.GetPaletteDict(Palette, Data.GFXMode);
            var bpDepth = Functions_Drawing.BPDepth(Data.GFXMode);

            // Fetch mode Width double check
            var blockWidth = 16;
            // Fetch mode 0 needs 16-pixel alignment, modes 1 and 2 need 32, mode 3 needs 64; any
            // other value keeps 16.
            var fetchMode = Assets.Scripts.Compiler.Compiler_Base.Instance_Amiga.Project.FMode;
            if (fetchMode == 1 || fetchMode == 2)
            {
                blockWidth = 32;
            }
            else if (fetchMode == 3)
            {
                blockWidth = 64;
            }

            // Example: a 336-pixel panel passes on fetch mode 0 but fails on mode 3, since 336 %
            // 64 = 16.
            if (Bitmap.Width % blockWidth != 0)
            {
                throw new SimpleException(string.Format("The width of panel {0} must be a multiple of {1} pixels wide on fetch mode {2}.", Key, blockWidth, fetchMode));
            }

            if (Container.PanelCenterAdjustment % blockWidth != 0)
            {
                throw new SimpleException(string.Format("The center adjustment of panel {0} must be a multiple of {1} pixels wide on fetch mode {2}.", Key, blockWidth, fetchMode));
            }

            // Prepare panel bytes
            shapeBytes = new List<byte>();
            // Separate byte lists for each section, concatenated at the end in a fixed order that
            // the offsets computed later depend on.
            var optionBytes = new List<byte>();
            var tableBytes = new List<byte>();
            var rainbowBytes = new List<byte>();

            // AdjustWidth counts extra 8-pixel byte columns beyond a 320-pixel panel; a 352-pixel
            // panel gives 4, and a narrower one gives a negative value.
            var data = new Scorpion_Panel_Data
            {
                ImgFadeIn = Data.FadeInFrames,
                ImgFadeOut = Container.SuggestedFadeOutFrames,
                OptionCount = (BlitzByte)Data.Options.Count,
                FadeInMusic = (BlitzByte)Data.FadeInMusic,
                FadeOutMusic = (BlitzByte)Data.FadeOutMusic,
                AdjustWidth = (Bitmap.Width - 320) / 8,
                AdjustCenter = Container.PanelCenterAdjustment,
                OverlapsGameView = (BlitzByte)Data.OverlapsGameView,
                Slot = (int)Data.PanelSlot,
                Gap = (BlitzByte)Container.SuggestedGap,
                HasTalkpad = (BlitzByte)Container.HasTalkpad(true),
                OptionSound = (int)GameSound.Get(Container.SuggestedOptionSound),
                CharTable = new CharTable(),
                FireIndicator = new Scorpion_Panel_Icon()
            };

            // SPRITE PANEL - PROCESS & EXIT
            if (Data.PanelSlot == PanelSlot.AmigaSpritePanel)
            {
                // Sprite panels carry only the header; these checks reject any talkpad, option or
                // element before the rest of the export runs.
                if (data.HasTalkpad) throw new SimpleException("Sprite panels do not support talkpads (yet), check panel " + Container.ID + ".");
                if (Container.Data.Options.Count > 0) throw new SimpleException("Sprite panels do not support options (yet), check panel " + Container.ID + ".");
                if (Container.Data.Elements.Any()) throw new SimpleException("Sprite panels do not support elements (yet)");
            }

            // NORMAL PANEL
            else
            {
                // Talkpad
                if (data.HasTalkpad)
                {
                    // Talkpad line height, height and Y are scaled by bitplane depth, while X and
                    // width stay in pixels.
                    var font = Manager.Instance.FontDictionary[Data.TalkpadFont].MetaData;
                    data.Talkpad = new PrintableArea
                    {
                        LineHeight = (BlitzByte)(font.LineHeight * Functions_Drawing.BPDepth(Data.GFXMode)),
                        CharacterWidth = (BlitzByte)font.SpaceWidth,
                        Width = Container.TalkpadWidth,
                        Height = Container.TalkpadHeight * Functions_Drawing.BPDepth(Data.GFXMode),
                        X = Container.TalkpadX,
                        Y = Container.TalkpadY * Functions_Drawing.BPDepth(Data.GFXMode),
                        OnType = VM_Label.TryGetOffsetSafe(Data.OnType, "On type event for talkpad " + Container.ID)
                    };
                }

                // Options
                var optionNumber = 0;
                foreach (var option in Data.Options)
                {
                    // Options are numbered from zero in the order they are stored, and that number
                    // is used in the error messages below.
                    var scorpionOption = ConstructOption(option, optionNumber, 1);
                    // The icon is split into option.Columns equal cells; the returned bob width is
                    // one cell wide and its height is already multiplied by depth.
                    scorpionOption.Icon = AppendImage(Container.GetChildPath(option.OptionIconPath), paletteDictionary, shapeBytes, option.Columns);

                    if (option.SuggestedX + scorpionOption.Icon.Width > Bitmap.Width)
                    {
                        throw new SimpleException(String.Format("Option {0} on Panel {1} extends off the right edge", optionNumber, Key));
                    }

                    // Dividing the bob height by bpDepth recovers the icon's pixel height before
                    // comparing it with the bitmap.
                    if (option.SuggestedY + scorpionOption.Icon.Height / bpDepth > Bitmap.Height)
                    {
                        throw new SimpleException(String.Format("Option {0} on Panel {1} extends off the bottom edge", optionNumber, Key));
                    }

                    // Rounds the icon's right edge up to a 16-pixel boundary. Example: X 20 and
                    // width 30 give (20+30+15)/16*16 = 64, and RestoreWidth becomes 64 minus
                    // RestoreStart.
                    var x2 = ((scorpionOption.X + scorpionOption.Icon.Width + 15) / 16) * 16;
                    scorpionOption.RestoreWidth = x2 - scorpionOption.RestoreStart;
                    // Y is converted to depth-scaled rows only after the bounds checks, which work
                    // in pixels.
                    scorpionOption.Y = scorpionOption.Y * Functions_Drawing.BPDepth(Data.GFXMode);

                    // Each option is serialized at the fixed size Scorpion_Panel_Option.SizeOf, so
                    // the options section is a packed array.
                    optionBytes.AddRange(scorpionOption.GetBytes(Scorpion_Panel_Option.SizeOf));
                    optionNumber++;
                }

                // Set up char table (+8 bytes, we lead with a blank character so that we don't accidentally get 0 which indicates an empty entry)
                tableBytes.AddRange(new Scorpion_Panel_Bob().GetBytes(Scorpion_Panel_Bob.SizeOf));
                // Characters come only from the talkpad font, so without a talkpad the table holds
                // only the leading blank entry.
                if (data.HasTalkpad)
                {
                    // Append the 224 characters of the talkpad font
                    var font = Manager.Instance.FontDictionary[Data.TalkpadFont];
                    var fontImage = Functions_Drawing.LoadPng(font.FilePath);
                    // 224 entries match AppendCharacter's 32-column by 7-row font grid.
                    for (int i = 0; i < 224; i++)
                    {
                        var character = AppendCharacter(shapeBytes, fontImage, paletteDictionary, i, font.MetaData.IsMonoSpaced);
                        // Each character's bob descriptor goes into tableBytes, and the value
                        // FindOrAddRange returns for it is stored as that character's table entry.
                        data.CharTable.Characters[i] = tableBytes.FindOrAddRange(character.GetBytes(Scorpion_Panel_Bob.SizeOf).ToList(), 2);
                    }
                }

                // Fire Indicator
                if (File.Exists(Container.FireIndicatorPath))
                {

                    // Negative positions are rejected; the indicator is only exported when its
                    // image file exists, and a missing file leaves the default FireIndicator in
                    // place.
                    if (Data.FireIndicatorX < 0)
                    {
                        throw new SimpleException(String.Format("Fire Indicator on Panel {0} is too far to the left", Key));
                    }

                    if (Container.FireIndicatorY < 0)
                    {
                        throw new SimpleException(String.Format("Fire Indicator on Panel {0} is too far to the top", Key));
                    }

                    data.FireIndicator.X = Container.FireIndicatorX;
                    // As with options and the talkpad, Y is stored in depth-scaled rows.
                    data.FireIndicator.Y = Container.FireIndicatorY * Functions_Drawing.BPDepth(Data.GFXMode);
                    data.FireIndicator.Bob = AppendImage(Container.FireIndicatorPath, paletteDictionary, shapeBytes);
                }

                // Choice Indicator
                if (File.Exists(Container.ChoiceIndicatorPath))
                {
                    // ChoiceIndicator gets only a bob, with no position set here.
                    data.ChoiceIndicator = AppendImage(Container.ChoiceIndicatorPath, paletteDictionary, shapeBytes);
                }

                // Rainbow
                data.FirstCopper = Container.SafeGetFirstCopper();

                // Copper rainbow: one colour register per 16-pixel column of the copper image,
                // sampled on every line.
                if (Container != null && BitmapCopper != null)
                {
                    // At most 32 columns are used; a 100-pixel wide copper image gives 6
                    // registers.
                    int count = Math.Min(BitmapCopper.Width / 16, 32);

                    // CountOfCopper counts copper moves per line: one per register in 12-bit mode,
                    // four in 24-bit mode (bank, high colour, bank, low colour), so 6 registers
                    // become 24 moves.
                    data.CountOfCopper = count;
                    if (Container.SuggestedCopper24)
                    {
                        data.CountOfCopper = (int)data.CountOfCopper * 4;
                    }

                    // The copper image must have one row per panel row, because each panel line
                    // takes its colours from the matching copper row.
                    if (Bitmap.Height != BitmapCopper.Height)
                    {
                        throw new SimpleException("Error with panel " + Key + ", copper image doesn't match panel image height");
                    }

                    for (int y = 0; y < BitmapCopper.Height; y++)
                    {
                        for (int x = 0; x < count; x++)
                        {
                            // Samples the left pixel of each 16-pixel column; colours start at the
                            // register given by SafeGetFirstCopper.
                            var p = BitmapCopper.GetPixel(x * 16, y);
                            var color = x + Container.SafeGetFirstCopper();

                            if (Container.SuggestedCopper24)
                            {
                                // 24-bit mode writes the high nibbles with the bank selected
                                // normally, then selects the low-nibble half of the same bank and
                                // writes the low nibbles.
                                SetPaletteBank(rainbowBytes, color, false);
                                SetColor(rainbowBytes, color, p.To12Bit());

                                SetPaletteBank(rainbowBytes, color, true);
                                SetColor(rainbowBytes, color, p.To12BitLower());
                            }
                            else
                            {
                                // 12-bit mode needs no bank write, just one colour move per
                                // register.
                                SetColor(rainbowBytes, color, p.To12Bit());
                            }
                        }
                    }
                }
            }

            // Elements
            List<Scorpion_Panel_Element> elementBlocks = new List<Scorpion_Panel_Element>();
            // elementNumber counts every stored element, including skipped ones, so error messages
            // refer to the element's position in Data.Elements.
            int elementNumber = 0;
            foreach (var element in Data.Elements)
            {
                // Elements without a variable are skipped entirely and do not count toward
                // ElementCount.
                if (string.IsNullOrWhiteSpace(element.Variable))
                {
                    elementNumber++;
                    continue;
                }

                var type = element.PanelElementType;

                // ConstructElement fills the shared fields; the switch below sets the type, image
                // and the width and height used for bounds and restore areas.
                var scorpionElement = ConstructElement(element, Compilers.amiga);

                var elementWidth = 0;
                var elementHeight = 0;
                var restoreWidth = 0;
                switch (type)
                {
                    case PanelElement.PanelElementTypes.Digits:
                        if (!string.IsNullOrWhiteSpace(element.NumberFont))
                        {
                            var font = Manager.Instance.NumberFontDictionary[element.NumberFont];
                            scorpionElement.PanelElementType = (int)type;

                            var image = Functions_Drawing.LoadPng(font.FilePath);
                            // Digit width is one glyph width times the digits needed for MaxValue.
                            // Example: a 100-pixel strip with radix 10 gives 10-pixel glyphs; if
                            // GetDigits returns 3 the element is 30 pixels wide.
                            elementWidth = (image.Width / font.MetaData.Radix) * Functions.GetDigits(element.MaxValue, font.MetaData.Radix);
                            elementHeight = image.Height;
                            scorpionElement.Radix = font.MetaData.Radix;

                            SetElementDigits(element, scorpionElement, font);
                            // The number font image is split into Radix columns, one bob cell per
                            // digit.
                            scorpionElement.Image = AppendImage(SaveData.ProjectPath + font.GetProjectRelativePath(), paletteDictionary, shapeBytes, font.MetaData.Radix);
                        }

                        restoreWidth = elementWidth;
                        break;
                    case PanelElement.PanelElementTypes.Bar:
                        if (!string.IsNullOrWhiteSpace(element.BarImage))
                        {
                            scorpionElement.PanelElementType = (int)type;
                            scorpionElement.Image = AppendImage(Container.GetChildPath(element.BarImage), paletteDictionary, shapeBytes);
                            elementWidth = scorpionElement.Image.Width;
                            elementHeight = scorpionElement.Image.Height / bpDepth;
                        }

                        restoreWidth = elementWidth;
                        break;

                    // Counter image is split into CounterDivisions cells, so Image.Width is one
                    // cell's width.
                    case PanelElement.PanelElementTypes.Counter:
                        if (!string.IsNullOrWhiteSpace(element.CounterImage1))
                        {
                            scorpionElement.PanelElementType = (int)type;
                            scorpionElement.Image = AppendImage(Container.GetChildPath(element.CounterImage1), paletteDictionary, shapeBytes, element.CounterDivisions);
                        }
                        scorpionElement.Radix = element.CounterDivisions;
                        // Example: a 64-pixel image with 4 divisions gives 16-pixel cells;
                        // MaxValue 8 gives 16*8/4 = 32 pixels.
                        elementWidth = scorpionElement.Image.Width * element.MaxValue;
                        elementWidth /= element.CounterDivisions;
                        elementHeight = scorpionElement.Image.Height / bpDepth;

                        restoreWidth = elementWidth;
                        break;

                    case PanelElement.PanelElementTypes.Text:
                        if (!string.IsNullOrWhiteSpace(element.Font))
                        {
                            var font = Manager.Instance.FontDictionary[element.Font];
                            scorpionElement.PanelElementType = (int)type;
                            // Text fonts use the same 32 by 7 grid as the talkpad, but each cell
                            // is cut to the font's space width and line height rather than the
                            // full cell.
                            scorpionElement.Image = AppendImage(SaveData.ProjectPath + font.GetProjectRelativePath(), paletteDictionary, shapeBytes, 32, 7, font.MetaData.SpaceWidth, font.MetaData.LineHeight);
                        }

                        elementHeight = scorpionElement.Image.Height / bpDepth;
                        elementWidth = scorpionElement.Image.Width;
                        // Text width is one character cell times MaxValue, and MaxValue is also
                        // stored as the number of characters.
                        elementWidth *= element.MaxValue;
                        scorpionElement.Digits = element.MaxValue;

                        restoreWidth = elementWidth;
                        break;
                }

                // FinishSettingElement runs after the type-specific setup and before the type
                // check, so it can still change the element.
                FinishSettingElement(element, scorpionElement);

                // An element whose type was not set by any case above, with the value left at -1,
                // is rejected here.
                if (scorpionElement.PanelElementType == -1)
                {
                    throw new SimpleException(String.Format("Unknown error with element {0} on Panel {1}", elementNumber, Key));
                }

                // Width and Height are still in pixels here; the height is depth-scaled only after
                // the bounds checks.
                scorpionElement.Width = elementWidth;
                scorpionElement.Height = elementHeight;

                // Restore width
                var processed = (element.SuggestedX + restoreWidth + 15) / 16 * 16;
                // Same 16-pixel rounding as for options, based on SuggestedX and the element's own
                // width.
                scorpionElement.RestoreWidth = processed - scorpionElement.RestoreStart;

                if (scorpionElement.X < 0)
                {
                    throw new SimpleException(String.Format("Element {0} on Panel {1} is too far to the left", elementNumber, Key));
                }

                if (scorpionElement.Y < 0)
                {
                    throw new SimpleException(String.Format("Element {0} on Panel {1} is too far to the top", elementNumber, Key));
                }

                if (scorpionElement.X + scorpionElement.Width > Bitmap.Width)
                {
                    throw new SimpleException(String.Format("Element {0} on Panel {1} extends off the right edge", elementNumber, Key));
                }

                if (scorpionElement.Y + scorpionElement.Height > Bitmap.Height)
                {
                    throw new SimpleException(String.Format("Element {0} on Panel {1} extends off the bottom edge", elementNumber, Key));
                }

                if (scorpionElement.Width == 0)
                {
                    throw new SimpleException(String.Format("Element {0} on Panel {1} has a width of 0", elementNumber, Key));
                }

                if (scorpionElement.Height == 0)
                {
                    throw new SimpleException(String.Format("Element {0} on Panel {1} has a height of 0", elementNumber, Key));
                }

                // From here on Y and Height are in depth-scaled rows, matching bob heights and the
                // talkpad fields.
                scorpionElement.Y = scorpionElement.Y * Functions_Drawing.BPDepth(Data.GFXMode);
                scorpionElement.Height = scorpionElement.Height * Functions_Drawing.BPDepth(Data.GFXMode);

                elementBlocks.Add(scorpionElement);

                elementNumber++;
                // ElementCount counts only exported elements, so it can be smaller than
                // elementNumber.
                data.ElementCount = (BlitzByte)((int)data.ElementCount + 1);
            }

            // Element Bytes
            var elementBytes = new List<byte>();
            // Each element is compared with every earlier one before being serialized; n elements
            // make n*(n-1)/2 comparisons.
            for (int i = 0; i < elementBlocks.Count; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    CompareRestoreArea(elementBlocks[i], elementBlocks[j]);
                }

                elementBytes.AddRange(elementBlocks[i].GetBytes(Scorpion_Panel_Element.SizeOf));
            }

            // Prepare all offsets
            data.OptionOffset = Scorpion_Panel_Data.SizeOf;
            // Sections follow the header in the order options, elements, rainbow, character table;
            // each offset is the previous offset plus the previous section's length.
            data.ElementOffset = (int)data.OptionOffset + optionBytes.Count;
            data.PanelCopperAddress = (int)data.ElementOffset + elementBytes.Count;
            data.CharTable.Offset = (int)data.PanelCopperAddress + rainbowBytes.Count;
            // PanelInterfaceAddress ends up at the end of the character table, which is also the
            // total length of the returned list when the header serializes to SizeOf bytes.
            data.PanelInterfaceAddress = (int)data.CharTable.Offset + tableBytes.Count;

            // Add panel bytes together
            var finalBytes = new List<byte>(data.GetBytes(Scorpion_Panel_Data.SizeOf));
            finalBytes.AddRange(optionBytes);
            finalBytes.AddRange(elementBytes);
            finalBytes.AddRange(rainbowBytes);
            finalBytes.AddRange(tableBytes);

            return finalBytes;
        }

        
        /// <summary>
        /// Adds one copper move to BPLCON3 selecting the 32-entry palette bank that holds colour
        /// index, optionally the low-nibble half.
        /// </summary>
        void SetPaletteBank(List<byte> copperBytes, int index, bool low)
        {
            // Example: colour 40 gives bank 1, shifted to 0x2000; with low set it becomes 0x2200.
            index /= 32; // palette bank is 32 entries
            index <<= 13; // top 3 bits are bank
            if (low) index |= 0x200; // bit for low

            copperBytes.AddWord((ushort)DynCopMacro.Register.BPLCON3);
            copperBytes.AddWord(index);
        }
        /// <summary>
        /// Adds one copper move writing a 12-bit colour to a colour register.
        /// </summary>
        static void SetColor(List<byte> copperBytes, int index, int color)
        {
            // Colour registers start at 0x180 and are one word apart, so colour 5 is written to
            // 0x18A.
            copperBytes.AddWord(0x180 + index * 2);
            copperBytes.AddWord(color);
        }

        /// <summary>
        /// MaxSpriteChannel starts from the project's available sprites; sprite parallax overrides
        /// it later.
        /// </summary>
        public static Scorpion_MapBackground ConstructMapBackground()
        {
            return new Scorpion_MapBackground()
            {
                MaxSpriteChannel = Compiler_Amiga.Instance_Amiga.Project.AvailableSprites,
            };
        }

        /// <summary>
        /// Builds the map background header, its copper data and parallax slice records, and stores
        /// any sprite parallax data as a separate cartridge bank.
        /// </summary>
        private List<byte> ExportBackground()
        {
            // Map background
            var bg = ConstructMapBackground();

            // Parallax image data
            var parallaxBytes = new List<byte>();

            // Parallax sprite color registers
            var colorLookup = new Dictionary<int, Color>[256];
            // colorLookup is indexed by colour register, each entry mapping a screen line to the
            // colour that register takes on that line.
            for (int i = 0; i < 256; i++)
            {
                colorLookup[i] = new Dictionary<int, Color>();
            }

            // Copper rainbow
            var rainbow = new List<Color>();

            // Copper sky: the colour of column 0 on each row becomes that line's rainbow colour.
            if (Container.Data.PanelSlot == PanelSlot.AmigaCopperSky)
            {
                for (int i = 0; i < Bitmap.Height; i++)
                {
                    var c = Bitmap.GetPixel(0, i);
                    rainbow.Add(c.ToColor());
                }
            }

            // Sprite parallax is rejected if any panel in the project overlaps the game view.
            if (Container.Data.PanelSlot == PanelSlot.AmigaSpriteParallax)
            {
                foreach (var panel in Manager.Instance.PanelDictionary.Values)
                {
                    if (panel.Data.OverlapsGameView) throw new SimpleException(String.Format("Sprite parallax not supported in projects with overlapping top panels, check panel {0} or level {1}", panel.ID, Container.ID));
                }

                // Fewer than 8 available sprites is rejected with the message below.
                if (Compiler_Amiga.Instance_Amiga.Project.AvailableSprites < 8)
                {
                    throw new SimpleException("Parallax requires screen to be moved at least 16 pixels to the right");
                }

                if (ProjectManager.ProjectContainer.GetGFXMode == GraphicModes.BP5 && Compiler_Amiga.Instance_Amiga.Project.FMode > 0)
                {
                    throw new SimpleException("Parallax is not supported in Five Bitplane (32 color) projects with AGA FMode enabled. Either disable AGA FMode or use a higher or lower color depth");
                }

                // Depths above 6 bitplanes are rejected.
                if (Functions_Drawing.BPDepth(ProjectManager.ProjectContainer.GetGFXMode) > 6)
                {
                    throw new SimpleException("Parallax is not currently supported at bitplanes 7 or 8");
                }

                // 1056 = 32 pixels of per-line register colours followed by 1024 pixels of
                // parallax image.
                if (Bitmap.Width != 1056)
                {
                    throw new SimpleException("Sprite parallax in map " + Container.ID + " must be 1056x wide exactly. Use the 'Convert parallax' button in the panel tab to convert the image to the correct layout.");
                }

                if (Bitmap.Height > 256)
                {
                    throw new SimpleException("Largest parallax height supported is 256 pix, check map " + Container.ID);
                }

                // Per-line state for AddBGSprite: the opaque register colours of each line,
                // whether the line is foreground, and whether it is in horizon mode.
                var rainbows = new List<List<Color>>();
                var foregrounds = new bool[256];
                var horizons = new bool[256];
                bool isForeground = false;
                var parallaxSliceMode = AmigaParallaxSliceModes.Repeating;

                // paletteCache keeps the 1024 image pixels of every line, indexed by column then
                // line.
                var paletteCache = new Color[1024, Bitmap.Height];
                var spriteRegisters = new List<Color>();
                // Four sprite register colours start black and carry over from line to line when
                // not replaced.
                while (spriteRegisters.Count < 4)
                {
                    spriteRegisters.Add(Color.Black);
                }

                for (int y = 0; y < Bitmap.Height; y++)
                {
                    var lineColors = new List<Color>();

                    // Samples x = 0, 8, 16 and 24; only fully opaque samples count.
                    for (int x = 0; x < 4; x++)
                    {
                        var p = Bitmap.GetPixel(x * 8, y).ToColor();

                        // Allow to be ignored with an alpha value of 0 in first 32 px
                        if (p.A == 255)
                        {
                            lineColors.Add(p);
                        }
                    }

                    // Opaque samples overwrite registers in order, so if the first sample is
                    // transparent the second one lands in register 0, and the remaining registers
                    // keep the previous line's colours.
                    for (int i = 0; i < lineColors.Count; i++)
                    {
                        spriteRegisters[i] = lineColors[i];
                    }

                    // Register 0's colour becomes the line's rainbow colour.
                    bg.Rainbow[y] = spriteRegisters[0].To12Bit();

                    // The other three colours go to the registers 13 to 15 places after
                    // SpriteStart, so GetRainbowBytes writes them on this line.
                    var firstSpriteReg = Compiler_Amiga.Instance_Amiga.Project.SpriteStart;
                    colorLookup[firstSpriteReg + 13][y] = spriteRegisters[1];
                    colorLookup[firstSpriteReg + 14][y] = spriteRegisters[2];
                    colorLookup[firstSpriteReg + 15][y] = spriteRegisters[3];

                    rainbows.Add(lineColors);

                    // Collect palette info
                    var uniquePalette = new HashSet<Color>();
                    // Reads the image part, which starts 32 pixels in, and gathers the set of
                    // colours used on the line.
                    for (int x = 0; x < 1024; x++)
                    {
                        var c = Bitmap.GetPixel(32 + x, y).ToColor();
                        uniquePalette.Add(c);
                        paletteCache[x, y] = c;
                    }
                        
                    // SingleOrDefault throws if two slices start on the same line; a slice's
                    // foreground flag and mode stay in force until the next slice starts.
                    var slice = Container.Data.PanelSlices.SingleOrDefault(p => p.GetTop(Data) == y);
                    if (slice != null)
                    {
                        isForeground = slice.IsForeground;
                        parallaxSliceMode = slice.AmigaSliceMode;
                    }
                    foregrounds[y] = isForeground;
                    horizons[y] = parallaxSliceMode == AmigaParallaxSliceModes.Horizon;

                    // A line is plain when its whole image part is a single colour equal to
                    // register 0.
                    var isPlainColor = uniquePalette.Count < 2 && uniquePalette.Contains(spriteRegisters[0]);
                    // Line type depends on mode, on whether a slice starts here, and, except for
                    // horizon mode, on whether the line is plain background.
                    if (parallaxSliceMode == AmigaParallaxSliceModes.Horizon)
                    {
                        // With safety rails on, horizon mode is rejected for projects above 4
                        // bitplanes.
                        if (Compiler_Amiga.Instance.Project.PlatformData.GFXMode > GraphicModes.BP4 && Compiler_Amiga.Instance.Project.SafetyRails)
                            throw new SimpleException("NO EXTRA BUGS: Horizon parallax slice mode requires 16 colors (4BP) or less in project settings");

                        // The first line of a slice gets the Static variant of each line type;
                        // later lines get the plain variant.
                        if (slice != null) bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.StaticHorizonPaletteLine;
                        else bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.HorizonPaletteLine;
                    }
                    else if (parallaxSliceMode == AmigaParallaxSliceModes.Cloud)
                    {
                        if (slice != null)
                        {
                            bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.StaticCloudPaletteLine;
                        }
                        else
                        {
                            // Plain background lines in cloud mode need no cloud palette and fall
                            // back to Static.
                            if (isPlainColor && !isForeground)
                            {
                                bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.Static;
                            }
                            else
                            {
                                bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.CloudPaletteLine;
                            }
                        }
                    }
                    else
                    {
                        // Default mode: plain background lines become Static or StaticPaletteLine,
                        // all others Palette or StaticPalette.
                        if (isPlainColor && !isForeground)
                        {
                            if (slice != null)
                            {
                                bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.StaticPaletteLine;
                            }
                            else
                            {
                                bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.Static;
                            }
                        }
                        else
                        {
                            if (slice != null)
                            {
                                bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.StaticPalette;
                            }
                            else
                            {
                                bg.CopperLineType[y] = (BlitzByte)(int)ParallaxCopperLineMode.Palette;
                            }
                        }
                    }
                }

                // Enable sprite rainbows
                bg.MaxSpriteChannel = 6;
                // Height is stored so that lines below the image can be told apart from parallax
                // lines.
                bg.HasSpriteParallax = 1;
                bg.SpriteParallaxHeight = Bitmap.Height;

                // Convert the parallax image to raw data
                for (int slice = 0; slice < 32; slice++)
                {
                    // 32 slices of two 16-pixel halves cover the 1024-pixel image as 64 strips;
                    // each half starts at slice*32 or slice*32+16.
                    bg.SPLeft[slice] = parallaxBytes.AddBGSprite(rainbows, (foregrounds), (horizons),
                        paletteCache, slice * 32);
                    bg.SPRight[slice] = parallaxBytes.AddBGSprite(rainbows, (foregrounds), (horizons),
                        paletteCache, (16 + slice * 32));
                }
            }

            // Non-sprite parallax
            else
            {
                // Without sprite parallax all 256 lines are Static and take the copper sky colour,
                // or black below its last row or when there is no sky.
                for (int i = 0; i < 256; i++)
                {
                    bg.CopperLineType[i] = (BlitzByte)(int)(ParallaxCopperLineMode.Static);

                    var c = Color.Black;
                    if (i < rainbow.Count) c = rainbow[i];
                    bg.Rainbow[i] = c.To12Bit();
                }
            }

            // HasCopperRainbow is set only if some line has a non-zero rainbow colour.
            bg.HasCopperRainbow = (BlitzByte)(bg.Rainbow.Any(p => (int)p > 0) ? 1 : 0);

            // Fill in copper custom copper operation run lengths
            var rainbowBytes = GetRainbowBytes(bg, colorLookup, Container);

            // Copper line types
            for (int i = 0; i < bg.CopperLineType.Length; i++)
            {
                // Runs after GetRainbowBytes: Static lines whose rainbow colour is 0 become
                // StaticUnscaled.
                if ((int)bg.CopperLineType[i] == (int)ParallaxCopperLineMode.Static &&
                    (int)bg.Rainbow[i] == 0)
                {
                    bg.CopperLineType[i] = (BlitzByte)(int)ParallaxCopperLineMode.StaticUnscaled;
                }
            }

            // Scorpion_Parallax bytes, copper areas
            bg.ParallaxSliceCount = Container.Data.PanelSlices.Count;
            // Slice records start right after the header and the copper operations.
            bg.ParallaxOffset = Scorpion_MapBackground.SizeOf + rainbowBytes.Count;
            var backgroundBytes = bg.GetBytes(Scorpion_MapBackground.SizeOf).ToList();
            backgroundBytes.AddRange(rainbowBytes);

            // Scorpion_Parallax dynamic panels
            foreach (var slice in Container.Data.PanelSlices)
            {
                var blitzSlice = slice.ToBlitzParallaxType(Container.Data);
                blitzSlice.SliceLineOffset = blitzSlice.SliceLine * (ProjectManager.ProjectContainer.Data.SpriteWidth / 4);
                var sliceBytes = blitzSlice.GetBytes(Scorpion_ParallaxSlice.SizeOf);
                backgroundBytes.AddRange(sliceBytes);
            }

            // Sizes are taken before export returns; the parallax data goes into its own "MP" bank
            // keyed by NumericID rather than into the returned bytes.
            var backgroundMemSize = backgroundBytes.Count;
            var parallaxMemSize = parallaxBytes.Count;
            Compiler_Amiga.Instance.Cartridge.AddBank("MP", NumericID, parallaxBytes.ToArray(),
                Manager.Instance.ProjectBase.Data.CrunchMode,
                "Parallax for background " + Container.ID);
            // Keeps the largest parallax and background sizes seen across all exported
            // backgrounds.
            Compiler_Amiga.Instance_Amiga.AccountedForParallaxMemorySize = Math.Max(Compiler_Amiga.Instance_Amiga.AccountedForParallaxMemorySize, parallaxMemSize);
            Compiler_Amiga.Instance_Amiga.AccountedForBackgroundMemorySize = Math.Max(Compiler_Amiga.Instance_Amiga.AccountedForBackgroundMemorySize, backgroundMemSize);
            return backgroundBytes;
        }

        /// <summary>
        /// Turns per-line register colours into copper moves and records each line's move count in
        /// bg.CustomCopperOperations; rainbowLookup is changed in place by the copper image.
        /// </summary>
        public static List<byte> GetRainbowBytes(Scorpion_MapBackground bg, Dictionary<int, Color>[] rainbowLookup, PanelContainer container)
        {
            var rainbowBytes = new List<byte>();

            // Copper image colors
            if (container != null)
            {
                // Each 16-pixel column of the copper image drives one register starting at
                // SafeGetFirstCopper; transparent pixels leave the existing colour, and lines past
                // 256 are ignored.
                var copperImage = container.CopperPng();
                if (copperImage != null)
                {
                    int columns = copperImage.Width / 16;
                    int lines = Math.Min(256, copperImage.Height);
                    for (int x = 0; x < columns; x++)
                    {
                        for (int y = 0; y < lines; y++)
                        {
                            var pixel = copperImage.GetPixel(x * 16, y);
                            if (pixel.A != 0)
                            {
                                rainbowLookup[x + container.SafeGetFirstCopper()][y] = pixel.ToColor();
                            }
                        }
                    }
                }
            }

            // paletteBank remembers the last colour written to each of the 256 registers across
            // lines, so a register is written only when its colour changes.
            var paletteBank = new Color[8 * 32];
            // Always 256 lines, whatever the image height; lines with no changes record 0
            // operations.
            for (int y = 0; y < 256; y++)
            {
                // Move count for this line, increased by AppendCopperOperation.
                int operationsOnThisLine = 0;

                // Write the parallax
                int bank = 0;
                // Register 0 is never written here.
                for (int i = 1; i < 256; i++)
                {
                    Color c;
                    if (rainbowLookup == null || rainbowLookup[i].TryGetValue(y, out c) == false) continue;
                    if (c == paletteBank[i]) continue; // Identical color no need to update

                    // Example: register 40 is bank 1, register 8 within it, written to 0x180 + 16
                    // = 0x190.
                    int registerBank = i / 32;
                    int reg = i % 32;

                    // A bank switch is emitted only when the register's bank differs from the one
                    // currently selected, so consecutive registers in one bank share one switch.
                    if (registerBank != bank)
                    {
                        AppendCopperOperation(rainbowBytes, ref operationsOnThisLine, (int)DynCopMacro.Register.BPLCON3, registerBank << 13);
                        bank = registerBank;
                    }

                    paletteBank[i] = c;
                    AppendCopperOperation(rainbowBytes, ref operationsOnThisLine, (0x180 + (reg * 2)), c.To12Bit());

                    // In 24-bit mode the low nibbles follow in the low-nibble half of the bank;
                    // bank is set to -1 so the next register selects its bank again and the line
                    // ends with a reset.
                    if (container != null && container.SuggestedCopper24)
                    {
                        AppendCopperOperation(rainbowBytes, ref operationsOnThisLine, (int)DynCopMacro.Register.BPLCON3, (registerBank << 13) | 0x200);
                        AppendCopperOperation(rainbowBytes, ref operationsOnThisLine, (0x180 + (reg * 2)), c.To12BitLow());
                        bank = -1;
                    }
                }

                // Reset the palette bank at the end of the line
                if (bank != 0)
                {
                    // Example: a line changing only register 40 in 12-bit mode gives a switch to
                    // bank 1, the colour write and this reset, 3 operations.
                    AppendCopperOperation(rainbowBytes, ref operationsOnThisLine, (int)DynCopMacro.Register.BPLCON3, 0);
                }

                // Define how many copper operations are on this line
                bg.CustomCopperOperations[y] = (BlitzByte)operationsOnThisLine;
            }

            return rainbowBytes;
        }

        /// <summary>
        /// Writes one register/value word pair and counts it toward the line's total.
        /// </summary>
        private static void AppendCopperOperation(List<byte> rainbowBytes, ref int operationsOnThisLine, int register, int value)
        {
            rainbowBytes.AddWord(register);
            rainbowBytes.AddWord(value);
            operationsOnThisLine++;
        }

        /// <summary>
        /// Cuts an image into columns by rows equal cells, converts each to image and mask data in
        /// shapeBytes, and returns a bob describing one cell.
        /// </summary>
        private Scorpion_Panel_Bob AppendImage(string path, PaletteDictionary paletteDictionary,
            List<byte> shapeBytes, int columns = 1, int rows = 1,
            int charWidth = 0, int charHeight = 0)
        {
            // Descriptor collects two longs per cell, image then mask, row by row.
            var image = Functions_Drawing.LoadPng(path);
            var rawDescriptorBytes = new List<byte>();

            // Cell size is the image divided evenly; any remainder pixels on the right or bottom
            // are never read.
            var charFullWidth = image.Width / columns;
            var charFullHeight = image.Height / rows;

            // Explicit charWidth and charHeight shrink the converted area to the cell's top-left
            // corner; a 256-pixel font with 32 columns has 8-pixel cells, and a space width of 6
            // converts 6-pixel areas.
            if (charWidth == 0) charWidth = charFullWidth;
            if (charHeight == 0) charHeight = charFullHeight;

            // Rows outer, columns inner, so cell n sits at descriptor bytes 8n to 8n+7.
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    var sprite = new List<byte>();
                    var mask = new List<byte>();
                    Functions_ByteSerialization.AddImageNonInterleavedMask(sprite, mask, paletteDictionary, image, Data.GFXMode, 0,
                        new Rectangle(charFullWidth * x, charFullHeight * y, charWidth, charHeight), 
                        false, null, null);
                    // Image and mask are each stored with FindOrAddRange using 2, and the returned
                    // values are stored as longs.
                    rawDescriptorBytes.AddLong(shapeBytes.FindOrAddRange(sprite, 2));
                    rawDescriptorBytes.AddLong(shapeBytes.FindOrAddRange(mask, 2));
                }
            }

            // The descriptor is placed in shapeBytes as well, and the bob points to it.
            return GenerateScorpionPanelBobData(charWidth, charHeight, shapeBytes, rawDescriptorBytes);
        }



        /// <summary>
        /// Converts one character of a 32 by 7 font grid, trimmed to its lowest and rightmost
        /// visible pixel.
        /// </summary>
        internal Scorpion_Panel_Bob AppendCharacter(List<byte> shapeBytes, Png fontImage, PaletteDictionary paletteDictionary, int index, bool isMonoSpaced)
        {
            // Example: a 256 by 56 font gives 8 by 8 cells; index 33 is column 1, row 1, starting
            // at (8, 8).
            var chWidth = fontImage.Width / 32;
            var chHeight = fontImage.Height / 7;

            int maxW = -1;
            int maxH = -1;
            // Cell origin in the font image: column index % 32, row index / 32.
            int x0 = (index % 32) * chWidth;
            int y0 = (index / 32) * chHeight;

            // Finds the largest x and y of any pixel with non-zero alpha; the left and top edges
            // are not trimmed.
            for (int x2 = 0; x2 < chWidth; x2++)
                for (int y2 = 0; y2 < chHeight; y2++)
                    if (fontImage.GetPixel(x2 + x0, y2 + y0).A > 0)
                    {
                        maxW = Math.Max(maxW, x2);
                        maxH = Math.Max(maxH, y2);
                    }

            // A fully transparent cell returns a default bob with no image data.
            if (maxW == -1)
                return new Scorpion_Panel_Bob();

            int w = maxW + 1;
            int h = maxH + 1;

            // Monospaced fonts keep the full cell width but still trim the height.
            if (isMonoSpaced) w = chWidth;

            var rawDescriptorBytes = new List<byte>();

            var sprite = new List<byte>();
            var mask = new List<byte>();
            // Converts only the measured area, with the same image and mask storage as
            // AppendImage.
            Functions_ByteSerialization.AddImageNonInterleavedMask(sprite, mask, paletteDictionary, fontImage, Data.GFXMode, 0,
                new System.Drawing.Rectangle(x0, y0, w, h), false, null, null);
            rawDescriptorBytes.AddLong(shapeBytes.FindOrAddRange(sprite, 2));
            rawDescriptorBytes.AddLong(shapeBytes.FindOrAddRange(mask, 2));

            return GenerateScorpionPanelBobData(w, h, shapeBytes, rawDescriptorBytes);
        }

        /// <summary>
        /// Wraps a descriptor into a bob; height is stored in depth-scaled rows, and DataTable is
        /// the value FindOrAddRange returns for the descriptor inside shapeBytes.
        /// </summary>
        internal Scorpion_Panel_Bob GenerateScorpionPanelBobData(int width, int height, List<byte> shapeBytes,
            List<byte> tableBytes)
        {
            // Example: a 12-pixel high image at 4 bitplanes gets Height 48.
            return new Scorpion_Panel_Bob()
            {
                Width = width,
                Height = height * Functions_Drawing.BPDepth(Data.GFXMode),
                DataTable = shapeBytes.FindOrAddRange(tableBytes, 2)
            };
        }
    }
}
