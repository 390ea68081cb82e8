/*
 * Builds a complete Mega Drive ROM image, or a 32X or Pico variant, from the current project and
 * writes it to the project's Mega Drive output path. The constructor does all of the work in a
 * fixed order: it packs sound data and the error font into cartridge banks, compiles code and
 * loads a template ROM, then patches the header. It then runs the panel, block, image, actor, map
 * and animation exporters, copies the cartridge into the ROM and pads it. Last, it fixes up sound
 * sample pointers and writes the header checksum. During export, the exporters call back into the
 * pattern lookup helpers at the end of the class, which share MD_Pattern_Lookup,
 * MD_StreamedPatterns and the per-map dictionaries.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using BigGustave;
using CaldaZa;
using UnityEngine;
using Scorpion.Entities;
using Scorpion.Export;
using System.Text;
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace Assets.Scripts.Compiler
{
    public class Compiler_MegaDrive : Compiler_MegaNeo
    {
        public bool Is32X
        {
            get { return Project.TargetPlatformContainer.MegaDrive_32XRequired; }
        }

        public bool IsPico
        {
            get { return Project.TargetPlatformContainer.Pico_Required; }
        }

        public MegaDrivePlaneModes CellMode
        {
            get { return Project.PlatformData.MDPlaneMode; }
        }

        public int MaxPatterns
        {
            get { return EnumFunction.Patterns(CellMode); }
        }

        public int BackgroundNameTable
        {
            get { return EnumFunction.BackgroundNameTable(CellMode); }
        }
        public int ForegroundNameTable
        {
            get { return EnumFunction.ForegroundNameTable(CellMode); }
        }

        public int FixWindowNameTable
        {
            get { return EnumFunction.FixWindowNameTable(CellMode); }
        }

        public int CellWidth
        {
            get { return EnumFunction.CellWidth(CellMode); }
        }

        /// <summary>
        /// The same base value is added to the fake allocmem address in the 32X branch of the
        /// constructor, and it is passed to PatchCartridgeToROM as the cartridge load offset.
        /// </summary>
        public int XOffset
        {
            get { return Is32X ? 0x880000 : 0; }
        }

        /// <summary>
        /// Two ints of four bytes each, so each name table lookup entry is 8 bytes.
        /// </summary>
        internal override int NameTableLookupSizeBytes
        {
            get { return (2) * sizeof(int); }
        }

        /// <summary>
        /// Maps project pattern indices to absolute indices in MD_StreamedPatterns. It starts with
        /// one entry, so index 0 already refers to pattern 0 before any exporter runs. Its final
        /// Count is checked against MaxPatterns and stored as the header's PatternCount.
        /// </summary>
        public List<int> MD_Pattern_Lookup = new List<int> { 0 };

        /// <summary>
        /// Keyed by map numeric ID and created lazily by RequestMapPatterns and
        /// RequestMapSubframes, so each map gets its own lookup list, separate from the
        /// project-wide one.
        /// </summary>
        internal Dictionary<int, List<int>> MD_MapPatternLookups = new Dictionary<int, List<int>>();
        internal Dictionary<int, List<int>> MD_MapSubframeLookups = new Dictionary<int, List<int>>();

        /// <summary>
        /// Shared pattern store that every Find*Pattern helper searches. It is serialised into the
        /// streamed patterns bank only after the map export has run.
        /// </summary>
        internal List<List<int>> MD_StreamedPatterns = Functions_MegaDrive.CreatePatternList(64, false);
        internal CartridgeBank imageBank;
        /// <summary>
        /// One cartridge bank per PCM sample, in the same order as the sound records in SoundBytes.
        /// The pointer fixup near the end of the constructor depends on index i here matching
        /// record i there.
        /// </summary>
        private List<CartridgeBank> SoundSamples = new List<CartridgeBank>();

        /// <summary>
        /// Everything happens here; constructing the object produces the ROM file. Any
        /// SimpleException thrown along the way stops the build before anything is written.
        /// </summary>
        public Compiler_MegaDrive(bool debugMode) : base(debugMode)
        {
            // xgm BGM
            switch (ProjectContainer.Suggested_MDSoundDriver)
            {
                case MDSoundDrivers.NoDriver:
                    // With safety rails off, NoDriver falls through with no sound banks added, and
                    // the empty project sound bank is still created below.
                    if (ProjectContainer.Data.SafetyRails)
                    {
                        // no driver just doesn't work full stop - it has nothing to play, and will crash if the player program contains anything referencing sound drvier
                        throw new SimpleException("NO EXTRA BUGS: 'No Driver' being present can cause crashes. Please select XGM or MML");
                    }
                    break;
                case MDSoundDrivers.XGM:
                    // XGM gets a null song, the 68K plugin and the Z80 driver, all with the last
                    // argument 2, before AddSounds appends the null sample and per-clip samples.
                    Cartridge.AddBank("MC", 0, File.ReadAllBytes(Application.streamingAssetsPath + "/plugins/xgm/stop_xgm.bin"), CrunchMode.NoCrunch, "XGM Null song", 2); // null xgm file - off
                    // push the XGM plugin into the ROM
                    Cartridge.AddBank("XG", -1, File.ReadAllBytes(Application.streamingAssetsPath + "/plugins/xgm/plugin_xgm.bin"), CrunchMode.NoCrunch, "XGM 68K Plugin Driver", 2);
                    Cartridge.AddBank("XG", 0, File.ReadAllBytes(Application.streamingAssetsPath + "/plugins/xgm/z80_xgm.bin"), CrunchMode.NoCrunch, "XGM Core Driver", 2);
                    AddSounds();
                    break;
                // Pico uses the same sound records and sample banks as XGM but none of the XGM
                // driver banks.
                case MDSoundDrivers.Pico:
                    AddSounds();
                    break;
                case MDSoundDrivers.MDSDRV:
                    // Every sound is converted into SoundBytes, but only those with a Source path
                    // are passed to the external linker.
                    List<string> mdsSoundFiles = new List<string>();
                    foreach (GameSound sound in Sound)
                    {
                        SoundBytes.AddRange(sound.ConvertToBytes(null, Compilers.megadrive, MDSoundDrivers.MDSDRV));
                        if (sound.Source != null)
                        {
                            mdsSoundFiles.Add(sound.Source);
                        }
                    }
                    if (mdsSoundFiles.Count > 0)
                    {
                        StringBuilder sbMml = new StringBuilder();
                        // The argument string names the two output files first, then appends each
                        // source path in quotes, e.g. -o mdsseq.bin mdspcm.bin "a.mml"  "b.mml" .
                        sbMml.Append("-o mdsseq.bin mdspcm.bin");
                        foreach(string sourceFilePath in mdsSoundFiles)
                        {
                            sbMml.Append(" \"" + sourceFilePath + "\" ");
                        }
                        // do MDSDRV things here
                        string outPath = Functions.ConvertFile(@"plugins/mdsdrv/mdslink.exe", sbMml.ToString(), null);
                        string mdsSeq = outPath + "/mdsseq.bin";
                        string mdsPcm = outPath + "/mdspcm.bin";
                        // Both outputs must exist in the directory returned by ConvertFile; a
                        // missing file is reported as a compile failure rather than added as an
                        // empty bank.
                        if (!File.Exists(mdsSeq))
                        {
                            throw new SimpleException("Unable to compile MDS Sequence - corrupt MML file?");
                        }
                        if (!File.Exists(mdsPcm))
                        {
                            throw new SimpleException("Unable to compile MDS Samples - corrupt MML file?");
                        }

                        Cartridge.AddBank("MS", 0, File.ReadAllBytes(Application.streamingAssetsPath + @"/plugins/mdsdrv/mdsdrv.bin"), CrunchMode.NoCrunch, "MDS Bin file");
                        Cartridge.AddBank("MS", 1, File.ReadAllBytes(mdsSeq), CrunchMode.NoCrunch, "MDS Sequence file");
                        Cartridge.AddBank("MS", 2, File.ReadAllBytes(mdsPcm), CrunchMode.NoCrunch, "MDS PCM file", 64 << 9);
                        MonoBehaviour.print(mdsSeq);
                    }
                    break;
            }

            // Always added, even when SoundBytes is empty. The returned bank is kept so its
            // RealOffset can be used to locate the sound records after the cartridge is in the
            // ROM.
            var soundBank = Cartridge.AddBank("PS", 0, SoundBytes.ToArray(), CrunchMode.NoCrunch, "Project sound");

            // send down fonts
            PaletteDictionary paletteDict = new PaletteDictionary();
            // Palette indices 1 and 2 get the error font's two colours; the font is then converted
            // against this dictionary into bank FN 0.
            paletteDict.PushColor(1, System.Drawing.Color.FromArgb(255, 227, 210, 182));
            paletteDict.PushColor(2, System.Drawing.Color.FromArgb(255, 73, 73, 73));
            AddFontToCartridge(ErrorFont, 0, paletteDict);

            // our codeblocks will now use this same base data in all future lookups for AddCompiledCodeToCartrige
            Functions_Drawing.GetPaletteDict(ProjectPalette, GraphicModes.BP4, false);

            PrecompileCode(Compilers.megadrive);

            CompileCode(CrunchMode.NoCrunch);

            List<byte> megaDriveRom;

            // 32X builds start from the 32X template and rewrite its vector area, header block and
            // SH2 vectors. Other builds use the plain template unchanged apart from the allocmem
            // patch.
            if (Is32X)
            {
                // the 32X template carries its own Mega Drive header, allowing a 32x cart to boot from a Mega Drive slot
                megaDriveRom = new List<byte>(Singleton<ResourceManager>.Instance.megadriverom32x.bytes);

                // Every long from offset 4 up to 0xFC is set to 0x3f0, the offset where the 32X
                // header block is copied next.
                for (int patchCounter = 0x00000004; patchCounter < 0x00000100; patchCounter += 4)
                {
                    Compiler_Base.PatchRom_L(megaDriveRom, 0x03f0, patchCounter);
                }

                byte[] sega32XHeader = Singleton<ResourceManager>.Instance.sega32X_header.bytes;

                for (int patchCounter = 0; patchCounter < sega32XHeader.Length; patchCounter++)
                {
                    megaDriveRom[0x03f0 + patchCounter] = sega32XHeader[patchCounter];
                }

                PatchString(megaDriveRom, "SEGA 32X", 0x100, 16);
                PatchString(megaDriveRom, "MARS CHECK MODE ", 0x3c0, 16);

                // Captured before the four words are appended, so the value 0x2000000 +
                // megaDriveSize written at 0x3e0, 0x3e4 and into every SH2 vector refers to where
                // those words start.
                int megaDriveSize = megaDriveRom.Count;

                Compiler_Base.PatchRom_L(megaDriveRom, 0x2000000 + megaDriveSize, 0x3e0);
                Compiler_Base.PatchRom_L(megaDriveRom, 0x2000000 + megaDriveSize, 0x3e4);

                Functions_ByteSerialization.AddWord(megaDriveRom, 0xaffe);
                Functions_ByteSerialization.AddWord(megaDriveRom, 0x0009);
                Functions_ByteSerialization.AddWord(megaDriveRom, 0xaffe);
                Functions_ByteSerialization.AddWord(megaDriveRom, 0x0009);

                // Equals megaDriveSize + 8, the offset straight after the four appended words,
                // where the SH2 vector table is about to be placed.
                int sh2VectorOffset = megaDriveRom.Count;

                Compiler_Base.PatchRom_L(megaDriveRom, sh2VectorOffset, 0x3d4);
                Compiler_Base.PatchRom_L(megaDriveRom, 0, 0x3d8);
                Compiler_Base.PatchRom_L(megaDriveRom, 0x120, 0x3dc);
                Compiler_Base.PatchRom_L(megaDriveRom, 0x6000000, 0x3e8);
                Compiler_Base.PatchRom_L(megaDriveRom, 0x6000000, 0x3ec);

                List<byte> sh2Vectors = new List<byte>();
                // 0x120 bytes of vectors at 4 bytes each gives 72 longs, all holding the same
                // value.
                for (int vectorCounter = 0; vectorCounter < 0x120; vectorCounter += 4)
                {
                    Functions_ByteSerialization.AddLong(sh2Vectors, 0x2000000 + megaDriveSize);
                }
                megaDriveRom.AddRange(sh2Vectors);

                SetFakeAllocmem(megaDriveRom, 0x880000 + 0x32a);
            }
            else
            {
                megaDriveRom = new List<byte>(Singleton<ResourceManager>.Instance.megadriverom.bytes);

                SetFakeAllocmem(megaDriveRom, 0x32a);
            }

            if (IsPico)
            {
                PatchString(megaDriveRom, "SEGA PICO", 0x100, 16);
            }

            // replace RTE with our Rts which will catch whenever we cause an exception
            PatchRom_FindAndReplace(megaDriveRom, new List<byte>() { 0x4a, 0x90, 0x67, 0x00, 0x00, 0x08, 0x20, 0x50, 0x60, 0x00, 0xff, 0xf6 },
                                                  new List<byte>() {  0x20, 0x7c, 0x00, 0xff, 0xff, 0xfc, 0x4e, 0x71, 0x4e, 0x71, 0x4e, 0x71 });

            DateTime dt = DateTime.Now;

            // Standard MD header

            string ioSupport = "J4";
            if (Project.SuggestedRead6Buttons)
            {
                ioSupport += "6";
            }

            // The field is 16 bytes: J4 alone, or J46 when six-button reading is on, padded with
            // spaces by PatchString.
            PatchString(megaDriveRom, ioSupport, 0x190, 16);
            int regionsOffset = 0x1f0;

            var regionCodes = Project.MDRegion;

            // Each selected region writes one letter in J, U, E order into consecutive bytes from
            // 0x1f0. For example, Japan plus Europe writes J at 0x1f0 and E at 0x1f1.
            if ((regionCodes & MDRegions.Japan) == MDRegions.Japan)
            {
                PatchString(megaDriveRom, "J", regionsOffset, 1);
                regionsOffset++;
            }
            if ((regionCodes & MDRegions.Americas) == MDRegions.Americas)
            {
                PatchString(megaDriveRom, "U", regionsOffset, 1);
                regionsOffset++;
            }
            if ((regionCodes & MDRegions.Europe) == MDRegions.Europe)
            {
                PatchString(megaDriveRom, "E", regionsOffset, 1);
                regionsOffset++;
            }

            // Pads the three-byte region field (0x1f0 to 0x1f2) with spaces. In the example above,
            // only 0x1f2 becomes a space; with all three regions selected the loop does not run.
            while (regionsOffset < 0x1f3)
            {
                PatchString(megaDriveRom, " ", regionsOffset, 1);
                regionsOffset++;
            }

            // Built from the current year and the month abbreviation for the current culture, then
            // cut or space-padded to 16 bytes.
            string copyright = $"(C)DALSAVIO {dt.ToString("yyyy")}.{dt.ToString("MMM")}";
            PatchString(megaDriveRom, copyright, 0x110, 16);

            PatchString(megaDriveRom, SaveData.ProjectName, 0x120, 48);
            PatchString(megaDriveRom, SaveData.ProjectName, 0x150, 48);

            // GetHashCode can be negative, in which case D8 yields a leading minus sign and nine
            // characters. For example, -12345 gives "-00012345", which the check below trims to
            // its last eight characters, "00012345".
            string serialNumber = SaveData.ProjectName.GetHashCode().ToString("D8");    // just an 8-digit decimal
            if (serialNumber.Length > 8)
            {
                serialNumber = serialNumber.Substring(serialNumber.Length - 8, 8);
            }

            PatchString(megaDriveRom, $"GM {serialNumber}-00", 0x180, 14);

            // Only zero or one save codeblock is accepted. With exactly one, the battery RAM
            // fields at 0x1b0 to 0x1bb are filled in.
            if (SaveCodeblocks.Count > 1)
            {
                throw new SimpleException("More than one save codeblock not supported - " + string.Join(", ", SaveCodeblocks));
            }
            if (SaveCodeblocks.Count == 1)
            {
                // Standard MD battery header
                PatchString(megaDriveRom, "RA", 0x1b0, 2);
                PatchRom_B(megaDriveRom, 0xf8, 0x1b2);
                PatchRom_B(megaDriveRom, 0x20, 0x1b3);
                PatchRom_L(megaDriveRom, 0x200001, 0x1b4);
                PatchRom_L(megaDriveRom, 0x20ffff, 0x1b8);
            }

            // SNK hack
            PatchOut(megaDriveRom, new byte[] { 0x33, 0xFC, 0x40, 0x00, 0x00, 0xDF, 0xF0, 0x9a });
            // PatchOut does not alter the ROM. It throws if either eight-byte sequence occurs
            // anywhere in it, so the build stops at this point.
            PatchOut(megaDriveRom, new byte[] { 0x33, 0xFC, 0xc0, 0x00, 0x00, 0xDF, 0xF0, 0x9a });
            
            // now go through the draw lists
            Assets.Scripts.Export.GamePanel.GamePanel<Compiler_MegaDrive>.ExportAll(this);

            // Exporters run in this order, and several of them add to MD_Pattern_Lookup and
            // MD_StreamedPatterns through the helpers at the end of the class.
            Assets.Scripts.Export.GameBlock.GameBlock.ExportAll(this, true);

            imageBank = Assets.Scripts.Export.GameImage.GameImage.ExportAll(this, true);

            // export all actors
            var actorBank = GameActor.ExportAll(this, null);

            // Checked after panels, blocks, images and actors have added their patterns, but
            // before the map export runs.
            if (MD_Pattern_Lookup.Count > MaxPatterns)
            {
                throw new SimpleException("Too many patterns in project!");
            }

            // Stored with three bytes per lookup entry.
            Cartridge.AddBank("PP", 0, Functions_MegaDrive.ToThreeByteArray(MD_Pattern_Lookup), CrunchMode.NoCrunch, "Project patterns");

            // do our maps here
            Assets.Scripts.Export.GameMap.GameMap<Compiler_MegaDrive>.ExportAll(this);

            // Serialised after the map export, so it holds everything the exporters have added to
            // MD_StreamedPatterns by this point.
            var projectPatternsBank = Cartridge.AddBank("PP", -1, MD_StreamedPatterns.ConvertPatternsToBytes(), CrunchMode.NoCrunch, "Streamed project patterns");

            // Put the header in the Cartridge, then copy it across
            Header_MegaDrive.PatternCount = MD_Pattern_Lookup.Count;
            Header_MegaDrive.MaxPatterns = MaxPatterns;
            Header_MegaDrive.FixWindowNameTable = FixWindowNameTable;
            Header_MegaDrive.ForegroundNameTable = ForegroundNameTable;
            Header_MegaDrive.BackgroundNameTable = BackgroundNameTable;
            Header_MegaDrive.CellSize = (int)CellMode;
            // Half the cell width or height minus one, so a 64-cell width gives an XMask of 31.
            Header_MegaDrive.XMask = (EnumFunction.CellWidth(CellMode) / 2) - 1;
            Header_MegaDrive.YMask = (EnumFunction.CellHeight(CellMode) / 2) - 1;
            // Widths 32, 64 and 128 map to shifts 7, 8 and 9; any other width leaves YShift at
            // whatever value it already had.
            switch (EnumFunction.CellWidth(CellMode))
            {
                case 32: Header_MegaDrive.YShift = 7; break;
                case 64: Header_MegaDrive.YShift = 8; break;
                case 128: Header_MegaDrive.YShift = 9; break;
            }
            Header_MegaDrive.ParallaxTilesX = EnumFunction.CellWidth(CellMode);
            Header_MegaDrive.ParallaxTilesY = EnumFunction.CellHeight(CellMode);

            // precalculated sprite width including padding tiles
            Header_MegaDrive.BottomLeft = (EnumFunction.CellWidth(CellMode) * 2) + 0;
            // For a 64-cell width, BottomLeft is 128 and BottomRight is 130.
            Header_MegaDrive.BottomRight = Header_MegaDrive.BottomLeft + 2;
            Header_MegaDrive.ReadSixButtons = Project.SuggestedRead6Buttons;


            var animationBank = GameAnimation.ExportAll(this, null);

            var frameBank = GameAnimationFrame.ExportAll(this, null);

            // Runs after every Header_MegaDrive field above has been assigned.
            AddProjectHeader(Compilers.megadrive, CrunchMode.NoCrunch);

            var miscBanks = AddMiscData();

            // Copy the package into the ROM
            PatchCartridgeToROM(megaDriveRom, XOffset, 0x31a);

            // pad the ROM up to a 128KB boundary with the engine strapline
            byte[] engineStrapline = System.Text.Encoding.ASCII.GetBytes("Scorpion Engine ");

            // Rounds the size up to the next multiple of 128KB. For example, 300,000 bytes becomes
            // (300000 + 131071) / 131072 = 3 blocks, or 393,216 bytes; a size already on the
            // boundary stays the same.
            int padSize = 128 * 1024;                                               
            int paddedRomSize = (megaDriveRom.Count() + padSize - 1) / padSize * padSize;     

            // The 4MB limit applies only with safety rails on; the 10MB limit below always
            // applies.
            if (paddedRomSize > 4096 * 1024 && Project.SafetyRails) 
            {
                throw new SimpleException("NO EXTRA BUGS: Exceeded maximum project size (Bank switching is not yet supported). If you know what you're doing, you can switch on extra bugs to ignore this message - but you will break compatibility with Mega CD and 32X addons.");
            }
            
            if (paddedRomSize > 10*1024*1024)
            {
                throw new SimpleException("Exceeded maximum possible project size, even breaking MegaCD and 32X compatibility");
            }

            // Each padding byte is chosen by the current ROM length modulo the 16-byte strapline,
            // so the text stays in phase with absolute offsets wherever the padding starts.
            while (megaDriveRom.Count() < paddedRomSize)     
            {   
                megaDriveRom.AddByte(engineStrapline[(megaDriveRom.Count() % engineStrapline.Count())]);                       
            }   

            // a bit early, but we need final size
            PatchRom_L(megaDriveRom, megaDriveRom.Count() - 1, 0x1a4);

            // The ROM end address is written first, because it needs the final padded size. It is
            // the offset of the last byte, Count - 1.
            PatchRedirects(megaDriveRom);

            // Only XGM and Pico builds call AddSounds, so only they have a SoundSamples list that
            // pairs one-to-one with the records in the sound bank.
            if (ProjectContainer.Suggested_MDSoundDriver == MDSoundDrivers.XGM || ProjectContainer.Suggested_MDSoundDriver == MDSoundDrivers.Pico)
            {
                // Record 0 is the null sound and sample 0 is null.raw. Each clip then adds one
                // record and one sample in the same loop, which keeps index i aligned in both
                // lists.
                int soundsFound = soundBank.OutBytes.Count() / Scorpion_Project_Sound.SizeOf;

                // now onto the project sound bank - unfortunately we have to loop through it and find the sound effect table that was pushed
                for (int i = 0; i < soundsFound; ++i)
                {
                    // Each record is read back from the ROM at the sound bank's RealOffset. Its
                    // sfx_ptr is set to its sample bank's RealOffset, and the record is written
                    // back in place. These offsets are read only after the cartridge has been
                    // copied into the ROM.
                    int soundBankPosition = i * Scorpion_Project_Sound.SizeOf + soundBank.RealOffset;
                    Scorpion_Project_Sound soundRow = new Scorpion_Project_Sound();
                    soundRow.FromByteArray(megaDriveRom, soundBankPosition);
                    soundRow.sfx_ptr = SoundSamples[i].RealOffset;
                    soundRow.ToByteArray(megaDriveRom, soundBankPosition);
                }
            }
            PostFixROM(megaDriveRom, imageBank, projectPatternsBank, frameBank, actorBank, animationBank, miscBanks.Item1, miscBanks.Item2);

            UInt16 checksum = 0;

            // Sums big-endian 16-bit words from 0x200 to the end, wrapping modulo 65536. The ROM
            // length is a multiple of 128KB by now, so i + 1 is always in range.
            for (int i = 0x200; i < megaDriveRom.Count; i += 2)
            {
                UInt16 nextWord = (UInt16)((megaDriveRom[i] << 8) + (megaDriveRom[i + 1]));
                checksum += nextWord;
            }

            // The checksum is written last; any later change to bytes from 0x200 onward would
            // leave it wrong.
            PatchRom_W(megaDriveRom, checksum, 0x18e);

            MonoBehaviour.print("MD checksum: " + checksum);

            File.WriteAllBytes(SaveData.ProjectMegaDrivePath, megaDriveRom.ToArray());
            Finished();
        }

        #region Sound

        /// <summary>
        /// Sound record 0 and sample bank XG 1 are always the null entries. Clips with no Clip are
        /// skipped entirely, so they add neither a record nor a sample.
        /// </summary>
        private void AddSounds()
        {
            // 0 = null sound
            Scorpion_Project_Sound nullSfx = new Scorpion_Project_Sound();
            SoundBytes.AddRange(Functions.GetBytes<Scorpion_Project_Sound>(nullSfx, Scorpion_Project_Sound.SizeOf));
            SoundSamples.Add(Cartridge.AddBank("XG", 1, File.ReadAllBytes(Application.streamingAssetsPath + @"/plugins/xgm/null.raw"), CrunchMode.NoCrunch, "XGM Null sound", 256));

            foreach (GameSound gameSound in Sound)
            {
                if (gameSound.Clip == null)
                {
                    continue;
                }
                //GET SOUND INFO
                List<byte> bPCMData = new List<byte>();
                // ConvertToBytes fills bPCMData with the sample data while returning the record
                // bytes. The sample bank ID is SoundSamples.Count + 1, so the first clip gets XG
                // 2.
                SoundBytes.AddRange(gameSound.ConvertToBytes(bPCMData, Compilers.megadrive, ProjectContainer.Suggested_MDSoundDriver));
                // new xgm format
                SoundSamples.Add(Cartridge.AddBank("XG", SoundSamples.Count + 1, bPCMData.ToArray(), CrunchMode.NoCrunch, "XGM PCM sound", 256));
            }
        }

        #endregion



        /// <summary>
        /// Writes exactly length bytes from offset: a longer value is cut off, and a shorter one is
        /// padded with 0x20 spaces. Characters outside ASCII become '?' under Encoding.ASCII.
        /// </summary>
        private void PatchString(List<byte> megaDriveRom, string value, int offset, int length)
        {
            byte[] outBytes = Encoding.ASCII.GetBytes(value);
            for (int i = 0; i < length; ++i)
            {
                if (i < outBytes.Length)
                {
                    megaDriveRom[i + offset] = outBytes[i];
                }
                else
                {
                    megaDriveRom[i + offset] = 0x20;
                }
            }
        }

        /// <summary>
        /// The font image is split into a grid 32 characters across and 7 down, but only the first
        /// 64 characters (the top two rows) are converted. Each character is an 8x8 pattern taken
        /// from the top-left of its cell and stored in bank FN fontId.
        /// </summary>
        internal void AddFontToCartridge(Png font, int fontId, PaletteDictionary paletteDictionary)
        {
            var pattern = Functions_MegaDrive.CreatePatternList(0, false);

            // For a 256-pixel-wide image, widthPerChar is 8; character 33 then starts at x = 8 and
            // y = heightPerChar.
            int widthPerChar = font.Width / 32;
            int heightPerChar = font.Height / 7;

            for (int i = 0; i < 64; ++i)
            {
                int xOffset = ((i % 32) * widthPerChar);
                int yOffset = ((i / 32) * heightPerChar);

                List<int> thisPattern = new List<int>();

                for (int y = 0; y < 8; ++y)
                {
                    for (int x = 0; x < 8; ++x)
                    {
                        byte index;
                        // Each pixel is mapped to a 16-colour palette index; the returned bool is
                        // not checked, so index keeps whatever TryGetIndex wrote.
                        paletteDictionary.TryGetIndex(font, xOffset + x, yOffset + y, 16, out index, false);
                        thisPattern.Add(index);
                    }
                }
                pattern.Add(thisPattern);
            }

            string name = fontId == 0 ? "Default MD font" : "Font for panel " + fontId;
            Cartridge.AddBank("FN", fontId, pattern.ConvertPatternsToBytes(), CrunchMode.NoCrunch, name);
        }

        /// <summary>
        /// Reads ten digit glyphs from a single row, each 8x8 from the top of its slot, and stores
        /// them in bank NF numberFontId.
        /// </summary>
        internal void AddNumberFontToMegaDrive(Png png, int numberFontId, PaletteDictionary paletteDictionary)
        {
            var pattern = Functions_MegaDrive.CreatePatternList(0, false);

            int widthPerChar = png.Width / 10;

            for (int i = 0; i < 10; ++i)
            {
                List<int> thisPattern = new List<int>();

                int xOffset = i * widthPerChar;
                for (int y = 0; y < 8; ++y)
                {
                    for (int x = 0; x < 8; ++x)
                    {
                        byte index;
                        paletteDictionary.TryGetIndex(png, xOffset + x, y, 16, out index, false);
                        thisPattern.Add(index);
                    }
                }
                pattern.Add(thisPattern);
            }

            string name = numberFontId == 0 ? "Default MD number font" : "Number font for panel " + numberFontId;
           Cartridge.AddBank("NF", numberFontId, pattern.ConvertPatternsToBytes(), CrunchMode.NoCrunch, name);

        }


        /// <summary>
        /// Tests every start position where the sequence fits. It throws on the first full match
        /// and otherwise returns without changing the ROM.
        /// </summary>
        private static void PatchOut(List<byte> megaDriveRom, byte[] patchOutList)
        {
            for (int romPos = 0; romPos <= megaDriveRom.Count - patchOutList.Length; ++romPos)
            {
                bool matches = true;
                for (int i = 0; i < patchOutList.Length; ++i)
                {
                    if (megaDriveRom[romPos + i] != patchOutList[i])
                    {
                        matches = false;
                        break;
                    }
                }
                if (matches == true)
                {
                    throw new SimpleException("Patch error");
                }
            }
        }

        /// <summary>
        /// Finds the run of consecutive absolute patterns in MD_StreamedPatterns that holds this
        /// sprite, then searches MD_Pattern_Lookup for a matching consecutive run. For example,
        /// with three patterns at absolute 40 and a lookup of [0, 7, 40, 41, 42, 9, 5], it returns
        /// 2. When no run matches, it appends 40, 41, 42 and returns the old Count.
        /// </summary>
        internal int FindProjectSpritePatterns(List<List<int>> thisSpritePattern)
        {
            int AbsoluteOffset = thisSpritePattern.FindSpritePattern(this.MD_StreamedPatterns);

            // look for an existing lookup
            for (int i = 0; i < MD_Pattern_Lookup.Count - thisSpritePattern.Count; ++i)
            {
                bool bSpritePass = true;
                for (int j = 0; j < thisSpritePattern.Count; ++j)
                {
                    if (MD_Pattern_Lookup[i + j] != AbsoluteOffset + j)
                    {
                        bSpritePass = false;
                        break;
                    }
                }
                if (bSpritePass == true)
                {
                    return (i);
                }
            }

            // otherwise add a new lookup
            int ProjectPatternOffset = MD_Pattern_Lookup.Count;

            for (int j = 0; j < thisSpritePattern.Count; ++j)
            {
                MD_Pattern_Lookup.Add(AbsoluteOffset + j);
            }

            return ProjectPatternOffset;
        }

        /// <summary>
        /// Returns a project lookup index with the flag bits of the absolute value kept on top. For
        /// example, an absolute value of 0x0812 splits into flags 0x0800 and index 0x012; if 0x012
        /// is already at lookup position 5, the result is 0x0805.
        /// </summary>
        internal int FindProjectPattern(List<int> thisPattern)
        {
            int AbsoluteOffset = thisPattern.FindPattern(this.MD_StreamedPatterns);

            // top five bits aren't needed for pattern lookup
            // but we want to add these bits when referencing AbsoluteOffset for palette/priority
            int flipData = AbsoluteOffset & 0xf800;

            // Only the low 11 bits are stored in MD_Pattern_Lookup, so the same pattern with
            // different flag bits shares one entry.
            int lookupValue = AbsoluteOffset & 0x7ff;

            // now the project lookup
            int ProjectPatternOffset = MD_Pattern_Lookup.IndexOf(lookupValue);

            if (ProjectPatternOffset == -1)
            {
                ProjectPatternOffset = MD_Pattern_Lookup.Count();
                MD_Pattern_Lookup.Add(lookupValue);
            }
            return (ProjectPatternOffset | flipData);
        }

        /// <summary>
        /// Returns the same list instance on every call for a given ID, so callers add to the
        /// stored lookup directly.
        /// </summary>
        internal List<int> RequestMapPatterns(int numericID)
        {
            if (!MD_MapPatternLookups.ContainsKey(numericID))
            {
                MD_MapPatternLookups[numericID] = new List<int>();
            }

            return MD_MapPatternLookups[numericID];
        }

        /// <summary>
        /// Same lazy creation as RequestMapPatterns, but for the per-map subframe lookups.
        /// </summary>
        internal List<int> RequestMapSubframes(int numericID)
        {
            if (!MD_MapSubframeLookups.ContainsKey(numericID))
            {
                MD_MapSubframeLookups[numericID] = new List<int>();
            }
            return MD_MapSubframeLookups[numericID];
        }

        // this works slightly differently on two counts
        // we are no longer looking up the fixed, absolute index of the pattern, but the streamed schedule address of the burst required to load DMA that index in
        // this makes it relative to the stream, which will use its own addressing later

        internal void FindMapSpritePatterns(List<List<int>> thisSpritePattern, int mapValue, Scorpion_ImageData_Subframe_MD subFrame)
        {
            // Uses the same run matching as FindProjectSpritePatterns, but against this map's own
            // lookup list, and it writes the result to subFrame.Pattern instead of returning it.
            int AbsoluteOffset = thisSpritePattern.FindSpritePattern(this.MD_StreamedPatterns);

            var mapRelativeLookup = RequestMapPatterns(mapValue);

            // look for an existing lookup
            for (int i = 0; i < mapRelativeLookup.Count - thisSpritePattern.Count; ++i)
            {
                bool bSpritePass = true;
                for (int j = 0; j < thisSpritePattern.Count; ++j)
                {
                    if (mapRelativeLookup[i + j] != AbsoluteOffset + j)
                    {
                        bSpritePass = false;
                        break;
                    }
                }
                if (bSpritePass == true)
                {
                    subFrame.Pattern = i;
                    return;
                }
            }

            // otherwise add a new lookup
            int ProjectPatternOffset = mapRelativeLookup.Count;
            // The new run starts at the current end of the map's list, and its absolute indices
            // are appended after this index is recorded.
            subFrame.Pattern = ProjectPatternOffset;

            for (int j = 0; j < thisSpritePattern.Count; ++j)
            {
                mapRelativeLookup.Add(AbsoluteOffset + j);
            }
        }
    }
}
