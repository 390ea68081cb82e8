/*
 * Builds the complete Amiga output in one constructor pass. It seeds the image and sprite buffers
 * with a first record and sets VM values before precompiling code, then derives the Amiga header
 * from project settings. Blocks, anim5s, sounds, teleporters, commands, animations, images,
 * sprites, attacks and misc data are appended to projectOutput in a fixed order, which forms the
 * Project Data bank. Panels, compiled code, maps and asset bundles follow; header fields that
 * depend on final buffer sizes are computed last. The result is written either as a bootable 880
 * KB disk image or as executables plus a saved cartridge. Memory totals gathered in fields along
 * the way are read later by LogMemoryUsage.
 */
using Assets.Scripts.Entities;
using Assets.Scripts.Export.GameBlock;
using Assets.Scripts.Export.GameImage;
using Assets.Scripts.Export.GameMap;
using Assets.Scripts.Export.GamePanel;
using Assets.Scripts.ScorpionImage;
using Assets.Scripts.VM;
using Scorpion.Entities;
using Scorpion.Export;
using CaldaZa;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using System.Text;
using Newtonsoft.Json;
using BigGustave;

namespace Assets.Scripts.Compiler
{
	public class Compiler_Amiga : Compiler_Base
	{
		/// <summary>
		/// Starts with one default entry at index 0, so the header count subtracts one and the
		/// export loop skips entries whose NumericID is 0.
		/// </summary>
		public List<GameAnim5> Anim5s = new List<GameAnim5>() { new GameAnim5() };
		internal Dictionary<string, GameImageAmiga> Frames = new();
		internal Dictionary<int, int> DefaultBackgroundPanelDict = new();
		internal StringBuilder ImageSizeLog = new();
		/// <summary>
		/// Bytes of the Project Data bank; the order of AddRange calls in the constructor fixes its
		/// layout, and its final Count is reported as project memory.
		/// </summary>
		internal List<byte> projectOutput = new();
		/// <summary>
		/// Label for whichever source last raised AccountedForMapGFXMemory; updated by SavePanel
		/// and by the asset bundle loop.
		/// </summary>
		private string largestMapGFX = "";
		private int AccountedForMapMemory;
		internal int AccountedForMusicMemory;
		/// <summary>
		/// Largest single graphics size seen among non-background panels and main-map asset
		/// bundles, counted as chip memory.
		/// </summary>
		private int AccountedForMapGFXMemory;
		internal int AccountedForParallaxMemorySize;
		internal int AccountedForBackgroundMemorySize;

		public Compiler_Amiga(MemorySaver memorySaver, bool debugMode) : base(debugMode)
		{
			// Appends one image record with both size fields set to -1 before any real image, so
			// real images follow it in ImageBytes.
			Scorpion_ImageData scorpion_ImageData = new() { WidthM1 = -1, HeightM1 = -1 };
			ImageBytes.AddRange(Functions.GetBytes(scorpion_ImageData, Scorpion_ImageData.SizeOf));

			// The S folder is created only for file-based builds; disk image builds write no loose
			// files.
			if (!ProjectContainer.HasFeature(TargetPlatformFeatures.track_disk))
			{
				Directory.CreateDirectory(SaveData.ProjectOutputPath + @"/S");
			}

			foreach (Anim5Container anim5 in Singleton<Manager>.Instance.Anim5Dictionary.Values)
				new GameAnim5(anim5.ID, anim5.MetaData.FrameSkip, anim5.FilePath);

			// Booleans become -1 for true and 0 for false, matching the all-bits-set convention
			// used for the VM values here.
			VM_Constants["agarequired"].Value = (short)(Project.TargetPlatformContainer.Amiga_AGARequired ? -1 : 0);
			VM_Variables["highcolor"].Values[0] = ((ProjectContainer.Suggested24BitColor || Project.TargetPlatformContainer.Amiga_AGARequired) ? -1 : 0);
			VM_Variables["agafmode"].Values[0] = Project.FMode;
			VM_Variables["isfloppy"].Values[0] = (Project.TargetPlatformContainer.HasFeature(TargetPlatformFeatures.track_disk) ? -1 : 0);
			PrecompileCode(Compilers.amiga);

			Log.AppendLine("=== Misc ===");

			// Example: XFillSize 22 gives BPSize 44 bytes and ScreenModulo 42; YFillSize 16 gives
			// BufferHeight 256 lines, and with BPDepth 5 MaxBufferHeight is 1280.
			Header_Amiga.YFillSizeM1 = (BlitzWord)(ProjectContainer.YFillSize - 1);
			Header_Amiga.BufferHeight = (BlitzWord)(Header_Amiga.Base.YFillSize * 16);
			Header_Amiga.BPDepth = (BlitzByte)Functions_Drawing.BPDepth(Project.GFXMode);
			Header_Amiga.MaxBufferHeight = (BlitzWord)(Header_Amiga.BufferHeight * Header_Amiga.BPDepth);
			Header_Amiga.XFillSizeM1 = (BlitzByte)(Header_Amiga.Base.XFillSize - 1);
			Header_Amiga.BPSize = (BlitzWord)(Header_Amiga.Base.XFillSize * 2);
			Header_Amiga.ScreenModulo = (BlitzWord)(Header_Amiga.BPSize - 2);
			// Both values are in 8-pixel units: Width 352 gives XWidthAdjust 4, XOffset 16 gives
			// XCenterAdjust 2.
			Header_Amiga.XWidthAdjust = (BlitzByte)((Project.Width - 320) / 8);
			Header_Amiga.XCenterAdjust = (BlitzByte)(Project.XOffset / 8);
			Header_Amiga.CopListFlags = (BlitzByte)(Project.SmoothScrolling ? 16 : 0);
			
			// FMode 1 needs an even XFillSize and FMode 3 a multiple of 4; other fetch modes are
			// not checked here.
			switch (Project.FMode)
			{
				case 1:
					if (Header_Amiga.Base.XFillSize % 2 != 0)
					{
						throw new SimpleException("Buffer Width must be a multiple of 2 when using FMode 1");
					}
					break;
				case 3:
					if (Header_Amiga.Base.XFillSize % 4 != 0)
					{
						throw new SimpleException("Buffer Width must be a multiple of 4 when using FMode 3");
					}
					break;
			}
			
			bool agarequired = Project.TargetPlatformContainer.Amiga_AGARequired;
			Header_Amiga.AGARequired = (BlitzByte)agarequired;

			Header_Amiga.AGASpriteMode = (BlitzByte)(int)Project.SpriteMode;

			// Seven- or eight-plane modes with fetch mode 0 are rejected only while SafetyRails is
			// on.
			if (Header_Amiga.BPDepth > 6 && Project.FMode == 0 && Project.SafetyRails)
			{
				throw new SimpleException("NO EXTRA BUGS: 7 and 8 bitplane modes require at least fetch mode 1");
			}

			// Control word sizes double with each sprite mode (2, 4, 8 bytes) and the totals are
			// twice those; any other mode leaves the fields unchanged.
			switch (Header_Amiga.AGASpriteMode)
			{
				case 0:
					Header_Amiga.ControlWordSize = 2;
					Header_Amiga.ControlWordTotalSize = 4;
					break;
				case 1:
					Header_Amiga.ControlWordSize = 4;
					Header_Amiga.ControlWordTotalSize = 8;
					break;
				case 2:
					Header_Amiga.ControlWordSize = 8;
					Header_Amiga.ControlWordTotalSize = 16;
					break;
			}

			// JoystickPort -1 marks keyboard commands, 1 and 0 the two ports; port lists are
			// sorted by buttonState descending, so higher states come first in the output.
			IEnumerable<ProjectCommand> keyboardCommands = Project.Commands.Where(p => p.JoystickPort == -1 && p.Compiler == Compilers.amiga).ToList();
			List<ProjectCommand> port1commands = Project.Commands.Where(p => p.JoystickPort == 1 && p.Compiler == Compilers.amiga).OrderByDescending(p => p.buttonState).ToList();
			List<ProjectCommand> port2commands = Project.Commands.Where(p => p.JoystickPort == 0 && p.Compiler == Compilers.amiga).OrderByDescending(p => p.buttonState).ToList();

			// Counts include the index-0 entry; the console output subtracts one to show only real
			// items.
			Header_Amiga.MusicCount = (ushort)Music.Count;
			Manager.Output("Project music: " + (Music.Count - 1));

			Header_Amiga.ActorCount = (ushort)Actors.Count;
			Manager.Output("Project actors: " + (Actors.Count() - 1));

			Header_Amiga.BlockCount = (ushort)Blocks.Count;
			Manager.Output("Project blocks: " + (Blocks.Count - 1));

			Header_Amiga.AnimationCount = (ushort)Animations.Count;
			Manager.Output("Project animations: " + (Animations.Count() - 1));

			Header_Amiga.AnimFiveCount = (ushort)Anim5s.Count - 1;
			Manager.Output("Project anim5s: " + (Anim5s.Count() - 1));

			Header_Amiga.SoundCount = (ushort)Sound.Count;
			Manager.Output("Project sounds: " + (Sound.Count - 1));

			Header_Amiga.TeleporterCount = (ushort)TeleportSources.Count;
			Manager.Output("Project teleporters: " + (TeleportSources.Count() - 1));

			//Project bytes
			Header_Amiga.Base.CommandCount1 = (BlitzByte)port1commands.Count;
			Header_Amiga.Base.CommandCount2 = (BlitzByte)port2commands.Count;
			VerifyCommandCounts(port1commands, port2commands);
			
			Header_Amiga.IsEHB = (BlitzByte)(Project.GFXMode == GraphicModes.EHB);
			// Rounds PaletteColors up to a multiple of 32: 40 gives 64, 32 stays 32.
			Header_Amiga.CopListColors = (BlitzWord)((Project.PaletteColors + 32 - 1) / 32 * 32);

			// Puts the sprite colour bank into both low nibbles, so bank 3 gives 0x33.
			int bpl4bits = (Project.SpriteColorBank << 4) | Project.SpriteColorBank;
			Header_Amiga.BPLCon4 = (BlitzWord)bpl4bits;

			Scorpion_SpriteInfo scorpion_SpriteInfo = new();
			// Seeds SpriteBytes with one empty record; SpriteCount below is SpriteBytes.Count /
			// SizeOf, so it includes this record.
			SpriteBytes.AddRange(Functions.GetBytes(scorpion_SpriteInfo, Scorpion_SpriteInfo.SizeOf));

			//Palettes
			GameImage.ExportAll(this, false);

			//Panels / assetbundles
			int initialLength = projectOutput.Count;
			Log.AppendLine("Maps and Asset Bundles Count: " + MapsAndAssetBundles.Count);
			Log.AppendLine("Maps and Asset Bundles Data Size: " + (projectOutput.Count - initialLength));

			//anims
			GameActor.ExportAll(this, projectOutput);

			//Blocks!
			initialLength = projectOutput.Count;
			projectOutput.AddRange(GameBlock.ExportAll(this));
			Log.AppendLine("Block Count: " + Blocks.Count);
			Log.AppendLine("Block Data Size: " + (projectOutput.Count - initialLength));

			//anim5s!
			initialLength = projectOutput.Count;
			// Each anim5 goes both into project data and into its own A5 bank, and PanelMemorySize
			// grows to the largest frame: 320x256 at 5 planes is 51200 bytes.
			foreach (GameAnim5 anim5 in Anim5s)
			{
				if (anim5.NumericID == 0) continue;

				projectOutput.AddRange(anim5.ConvertToBytes());
				int size = anim5.Header.Width * anim5.Header.Height * anim5.Header.BP / 8;
				Header_Amiga.PanelMemorySize = (uint)Math.Max(size, (int)Header_Amiga.PanelMemorySize);
				Cartridge.AddBank("A5", anim5.NumericID, anim5.Bytes, Project.CrunchMode, "Anim5 " + anim5.ID);
			}
			Log.AppendLine("Anim5 Count: " + (Anim5s.Count - 1));
			Log.AppendLine("Anim5 Data Size: " + (projectOutput.Count - initialLength));

			//Sounds!
			initialLength = projectOutput.Count;
			foreach (var sound in Sound)
				projectOutput.AddRange(sound.ConvertToBytes(
						GetAssetBundle(sound.AssetBundle, Functions_Drawing.BPDepth(Project.GFXMode)),
						Compilers.amiga, MDSoundDrivers.MDSDRV));
			Log.AppendLine("Sound Count: " + Sound.Count);
			Log.AppendLine("Sound Data Size: " + (projectOutput.Count - initialLength));

			//Teleporters!
			initialLength = projectOutput.Count;
			projectOutput.AddRange(TeleporterBytes());
			Log.AppendLine("Teleporter Count: " + TeleportSources.Count);
			Log.AppendLine("Teleporter Data Size: " + (projectOutput.Count - initialLength));

			//key presses
			initialLength = projectOutput.Count;
			// The press handler is stored at the key code and the release handler at the code with
			// bit 7 set, so key 0x45 releases through slot 0xC5; offsets of 0 or less leave a slot
			// unset.
			foreach (ProjectCommand command in keyboardCommands)
			{
				byte key;

				key = (byte)command.Key;
				int offset = command.OnPress.TryGetOffsetSafe("On Key Press");
				if (offset > 0) Header_Amiga.KeyCommands[key] = offset;

				int keyUpFlag = 0b10000000;
				key |= (byte)keyUpFlag;
				offset = command.OnRelease.TryGetOffsetSafe("On Key Release");
				if (offset > 0) Header_Amiga.KeyCommands[key] = offset;
			}

			//commands
			foreach (ProjectCommand command in port1commands)
			{
				projectOutput.AddRange(command.ConvertToBytes());
			}
			foreach (ProjectCommand command in port2commands)
			{
				projectOutput.AddRange(command.ConvertToBytes());
			}

			GameAnimation.ExportAll(this, projectOutput);
			GameAnimationFrame.ExportAll(this, projectOutput);

			//Images! (Tiles)
			initialLength = projectOutput.Count;
			// From here the layout is images, sprites, an attack count word, attack records, then
			// misc bytes.
			projectOutput.AddRange(ImageBytes);

			//Sprites!
			Header_Amiga.SpriteCount = (BlitzWord)(SpriteBytes.Count / Scorpion_SpriteInfo.SizeOf);
			Log.AppendLine("Sprites: " + Header_Amiga.SpriteCount);
			Log.AppendLine("Sprites Data Size: " + SpriteBytes.Count);
			projectOutput.AddRange(SpriteBytes);

			//Attacks!
			Log.AppendLine("Attack Data: " + (AttackBytes.Count / Scorpion_AttackData.SizeOf));
			Log.AppendLine("Attack Data Size: " + AttackBytes.Count);
			// The record count is written as a word ahead of the attack records so a reader knows
			// how many follow.
			Functions_ByteSerialization.AddWord(projectOutput, AttackBytes.Count / Scorpion_AttackData.SizeOf);
			projectOutput.AddRange(AttackBytes);
			
			//MiscBytes (Used for Collision Property Bids)
			Log.AppendLine("Misc data size: " + MiscBytes.Count);
			projectOutput.AddRange(MiscBytes);

			Header_Amiga.FrameCount = (BlitzWord)AnimationFrames.Count;

			// generate background panel blocks
			foreach (IGameMap map in MapsAndAssetBundles.Values)
			{
				if (map != null && map is GameMapAmiga)
				{
					(map as GameMapAmiga)!.GenerateBackgroundPanel();
				}
			}

			// large panel export
			foreach (IGamePanel panel in Panels)
			{
				if (panel is GamePanelAmiga)
				{
					Manager.Output($"Parsing panel {(panel as GamePanelAmiga)!.Container.ID}");
					try
					{
						largestMapGFX = SavePanel(panel as GamePanelAmiga, this, largestMapGFX, Log);
					}
					catch (Exception e)
					{
						Functions.Rethrow(e, $"Cannot parse panel {(panel as GamePanelAmiga)!.Container.ID}. {e.Message}");
					}
				}
			}
			CompileCode(Project.CrunchMode);

			// saving one M by treating maps & asset bundles together again
			GameMap<Compiler_Amiga>.ExportAll(this);

			// The endrun file is copied only for file-based builds that use the EndRun memory
			// saver.
			if (!ProjectContainer.HasFeature(TargetPlatformFeatures.track_disk) && memorySaver == MemorySaver.EndRun)
				File.Copy(Application.streamingAssetsPath + @"/ExportPlatforms/ADF/endrun",
					SaveData.ProjectOutputPath + @"endrun", true);
		
			// Each bundle becomes an AB bank. Empty bundles get a four-byte zero so the bank is
			// never empty. A bundle matched to a map removes that map from AssetBundlesUsed, and
			// only main maps count toward map graphics memory.
			using (var enumerator = AssetBundles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var assetBundle = enumerator.Current;
					if (assetBundle.Value.Count == 0)
					{
						assetBundle.Value.AddLong(0); // put a long for an empty asset bundle
					}

					bool isMainMap = false;
					string source = "(Unknown bundle)";
					if (assetBundle.Key == 0)
					{
						source = "(Core project asset bundle)";
					}
					else {
						var map = MapsAndAssetBundles.Values.FirstOrDefault(p => p.NumericID == assetBundle.Key);
						if (map != null) {
							source = $"({map.ID})";
							AssetBundlesUsed.Remove(map.ID.TrimToLowerInvariant());
							// main maps only:
							isMainMap = Singleton<Manager>.Instance.MapDictionary.ContainsKey(map.ID);
						}
					}
					Cartridge.AddBank("AB", assetBundle.Key, assetBundle.Value.ToArray(), Project.CrunchMode, "Asset bundle " + assetBundle.Key + " " + source);
					if (isMainMap && assetBundle.Value.Count > AccountedForMapGFXMemory)
					{
						largestMapGFX = "(level gfx bundle " + assetBundle.Key + ")";
						AccountedForMapGFXMemory = Math.Max(AccountedForMapGFXMemory, assetBundle.Value.Count);
					}
				}
			}
			// Any name left here was referenced by code but matched no exported bundle.
			if (AssetBundlesUsed.Count > 0)
			{
				throw new SimpleException("These asset bundles are referenced in codeblocks but unused. All references to these must be disabled from codeblocks: " + string.Join(" ", AssetBundlesUsed));
			}

			//Anim5 container variables need to be set first
			Header_Amiga.BufferHeightCork = (ushort)(Header_Amiga.BufferHeight + 1 + Header_Amiga.MaxLevelWidth / ProjectContainer.XFillSize);
			
			// Bytes for a full buffer: 22 * 16 pixels * 277 lines * 5 planes / 8 = 60940;
			// PanelMemorySize only ever grows to this.
			int panelsize = ProjectContainer.XFillSize * 16 * (int)Header_Amiga.BufferHeightCork * (int)Header_Amiga.BPDepth / 8;
			if (panelsize > (int)Header_Amiga.PanelMemorySize)
			{
				Header_Amiga.PanelMemorySize = (uint)panelsize;
			}

			// With XCenterAdjust 4, copperCenter is 0, giving CopperLeftStart 79,
			// SpriteParallaxStart 159 and, for XRes 320, CopperRightEnd 239 and SpriteMoves 9.
			int copperCenter = Header_Amiga.XCenterAdjust - 4;
			
			Header_Amiga.ReadCD32Buttons = (BlitzByte)Project.SuggestedReadCD32Buttons;
			Header_Amiga.SpriteMoves = (BlitzByte)((Header_Amiga.Base.XRes / 32) - 1);
			Header_Amiga.CopperLeftStart = (ushort)(79 + copperCenter * 4);
			Header_Amiga.CopperRightEnd = (ushort)(Header_Amiga.CopperLeftStart + Header_Amiga.Base.XRes / 2);
			// XRes 288 from a centred start would end at 223, which is replaced by 221.
			if (Header_Amiga.CopperRightEnd == 223)
				Header_Amiga.CopperRightEnd = 221;
			// Each bitplane beyond four moves CopperLeftStart two units earlier, so eight planes
			// start 8 earlier.
			if (Header_Amiga.BPDepth>4)
				Header_Amiga.CopperLeftStart -= 2;
			if (Header_Amiga.BPDepth>5)
				Header_Amiga.CopperLeftStart -= 2;
			if (Header_Amiga.BPDepth>6)
				Header_Amiga.CopperLeftStart -= 2;
			if (Header_Amiga.BPDepth>7)
				Header_Amiga.CopperLeftStart -= 2;
			Header_Amiga.SpriteParallaxStart = (uint)(159 + copperCenter * 8);
			Header_Amiga.DoubleCopper = (BlitzByte)Project.PlatformData.SuggestedDoubleCopper;

			// Read only now, after map export, so the map memory total reflects the final header
			// value.
			AccountedForMapMemory = (int)Header_Amiga.Base.MapMemorySize;
			// The header is added before the Project Data and redirect banks.
			AddProjectHeader(Compilers.amiga, Project.CrunchMode);
			Cartridge.AddBank("PD", 0, projectOutput.ToArray(), Project.CrunchMode, "Project Data");
			Cartridge.AddBank("VR", 0, SerializeRedirects(), Project.CrunchMode, "Project virtual machine redirects");

			Log.Append(ImageSizeLog.ToString());

			// Disk path: a 1024-byte boot sector, then the ZX0-crunched code hunk plus filesystem,
			// then the cartridge, padded to 880 KB. Fields at boot sector offsets 16 to 34 record
			// block counts and lengths that are patched in as each part is placed.
			if (ProjectContainer.HasFeature(TargetPlatformFeatures.track_disk))
			{
				byte[] diskFiller = Encoding.ASCII.GetBytes("Scorpion Engine ");
				List<byte> adf = File.ReadAllBytes(Application.streamingAssetsPath + @"/plugins/amiga_boot_sector/bootsector.bin").ToList();
				if (adf.Count != 1024) throw new SimpleException("Boot sector is not 1024 bytes (corrupted?)");
				List<byte> gamecustomdisk = Singleton<ResourceManager>.Instance.gamecustomdisk.bytes.ToList();
				// The long at offset 28 is the code length in longwords, with code starting at 32;
				// the filesystem length sits 8 bytes before the end of the code hunk, after three
				// trailing longs.
				int codelen = GetLong(gamecustomdisk, 28)*4;
				var codebytes = gamecustomdisk.GetRange(32, codelen);
				int codeHunkSize = (32 + codelen + 4 + 4 + 4);
				int fsLen = GetLong(gamecustomdisk, codeHunkSize - 8) * 4;
				var fsbytes = gamecustomdisk.GetRange(codeHunkSize, fsLen);
				var inPath = UnityEngine.Application.temporaryCachePath + "/in.dat";
				var outPath = UnityEngine.Application.temporaryCachePath + "/out.dat";
				// The raw code is written to in.dat, the ZX0 process is run to completion, and its
				// result is read back from out.dat.
				System.IO.File.WriteAllBytes(inPath, codebytes.ToArray());
				CartridgeBank.ZX0Process.Start();
				CartridgeBank.ZX0Process.WaitForExit();
				var processed = File.ReadAllBytes(outPath).ToList();
				while ((processed.Count() & 1) == 1) processed.Add(0);
				var crunchedCodeAndFS = new List<byte>();
				crunchedCodeAndFS.AddRange(processed);
				crunchedCodeAndFS.AddRange(fsbytes);
				PatchRom_W(adf, adf.Count / 512, 16);
				// Block counts round up: 1300 bytes of code and filesystem need (1300 + 511) / 512
				// = 3 blocks.
				PatchRom_W(adf, (crunchedCodeAndFS.Count +511) / 512, 18);
				PatchRom_L(adf, codebytes.Count(), 20);
				PatchRom_L(adf, processed.Count(), 24);
				PatchRom_W(adf, fsbytes.Count/4-1, 28);
				adf.AddRange(crunchedCodeAndFS);
				// Pads to the next 512-byte block with the repeating filler text so the cartridge
				// starts on a block boundary recorded at offset 30.
				while (adf.Count % 512 != 0)
				{
					adf.AddByte(diskFiller[adf.Count()%diskFiller.Count()]);
				}
				PatchRom_W(adf, adf.Count / 512, 30);
				var cartridgeBytes = Cartridge.GetBytes(adf.Count,0);
				PatchRom_W(adf, (Cartridge.TotalHeaderSize+511)/512, 32);
				adf.AddRange(cartridgeBytes);
				PatchRom_W(adf, (adf.Count + 511) / 512, 34);

				int adfLength = 880 * 1024;
				// The overflow is reported rounded up to whole KB: 880 excess bytes give (1023 +
				// 880) / 1024 = 1.
				if (adf.Count > adfLength) throw new SimpleException($"Game is {(1023 + adf.Count - adfLength) / 1024}kb too large for one disk! Multi disk support will come in future. Consider using ZX0 compression if you are not already.");
				while (adf.Count < adfLength) adf.AddByte(diskFiller[adf.Count() % diskFiller.Count()]);
				
				// Standard Amiga boot block checksum: sums the first 256 longs with end-around
				// carry, then stores the complement at offset 4.
				ulong checksum = 0;
				for (int i = 0; i < 256; i++)
				{
					ulong k = (uint)GetLong(adf, i * 4);
					checksum += k;
					if (checksum > 0xffffffff)
					{
						checksum++;
						checksum &= 0xffffffff;
					}
				}
				PatchRom_L(adf, (int)~checksum, 4);

				File.WriteAllBytes(SaveData.ADFPath, adf.ToArray());
			}
			else
			{
				// File-based output: both executables get the project's default icon as .info
				// files, old .exe names are removed, and the cartridge is saved to disk.
				var defaulticon = File.ReadAllBytes(SaveData.ProjectPath + "defaulticon.info");
				File.WriteAllBytes(SaveData.ProjectOutputPath + "game", Singleton<ResourceManager>.Instance.game.bytes);
				File.WriteAllBytes(SaveData.ProjectOutputPath + "game-crunched", Singleton<ResourceManager>.Instance.gamecrunched.bytes);
				File.WriteAllBytes(SaveData.ProjectOutputPath + "game.info", defaulticon);
				File.WriteAllBytes(SaveData.ProjectOutputPath + "game-crunched.info", defaulticon);
				DeleteIfExists("game.exe");
				DeleteIfExists("game-crunched.exe");
				DeleteIfExists("game.exe.info");
				DeleteIfExists("game-crunched.exe.info");
				Cartridge.Save();
			}

			Finished();
		}
		
		/// <summary>
		/// The path is relative to the project output folder; a missing file is skipped without
		/// error.
		/// </summary>
		private void DeleteIfExists(string path)
		{
			path = SaveData.ProjectOutputPath + path;
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Reads a big-endian 32-bit value: bytes 00 00 01 00 give 256. A set top bit gives a
		/// negative int.
		/// </summary>
		private static int GetLong(List<byte> adf, int i)
		{
			return adf[i] << 24 | adf[i + 1] << 16 | adf[i + 2] << 8 | adf[i + 3];
		}

		/// <summary>
		/// Adds each estimate to a chip or other total through AccountForMemory; buffer memory
		/// counts twice PanelMemorySize, and fixed OS allowances of 99328 and 105472 bytes are
		/// added.
		/// </summary>
		internal override void LogMemoryUsage()
		{
			int chipAllocated = 0;
			int otherAllocated = 0;

			Log.AppendLine("");
			Log.AppendLine("For chip:");
			AccountForMemory("Map gfx " + largestMapGFX, AccountedForMapGFXMemory, ref chipAllocated);
			AccountForMemory($"Music memory ({largestMod})", AccountedForMusicMemory, ref chipAllocated);
			AccountForMemory($"BP Buffer memory", (int)Header_Amiga.PanelMemorySize * 2, ref chipAllocated);
			AccountForMemory("Core sfx/gfx memory", AssetBundles[0].Count, ref chipAllocated);
			AccountForMemory("Parallax memory", AccountedForParallaxMemorySize, ref chipAllocated);
			AccountForMemory("OS/other estimated", 99328, ref chipAllocated);

			Log.AppendLine("");
			Log.AppendLine("For other:");
			AccountForMemory("Map data memory", AccountedForMapMemory, ref otherAllocated);
			AccountForMemory("Map background memory", AccountedForBackgroundMemorySize, ref otherAllocated);
			AccountForMemory("EXE memory", Singleton<ResourceManager>.Instance.game.bytes.Length, ref otherAllocated);
			AccountForMemory("vm memory", VM_Bytes.Count, ref otherAllocated);
			AccountForMemory("project memory", projectOutput.Count, ref otherAllocated);
			AccountForActorMemory(ref otherAllocated);
			AccountForMemory("OS/other estimated", 105472, ref otherAllocated);

			// total
			Log.AppendLine("");
			Log.AppendLine("Accounted memory chip: " + chipAllocated);
			Log.AppendLine("Accounted memory other: " + otherAllocated);
			Log.AppendLine("Accounted memory total: " + (chipAllocated + otherAllocated));
		}

		/// <summary>
		/// Writes the redirect count as a long, then each redirect as a long: three redirects give
		/// 16 bytes.
		/// </summary>
		byte[] SerializeRedirects()
		{
			List<byte> bytes = new List<byte>();
			bytes.AddLong(VM_Redirects.Count);
			foreach(int i in VM_Redirects){
				bytes.AddLong(i);
			}
			return bytes.ToArray();
		}

		/// <summary>
		/// Writes a Scorpion_Interface header and then the pixel data into outputBytes, appending
		/// to any bytes the caller passed. Sprite panels are encoded as at most 8 sprites, others
		/// as interleaved bitplanes. The result is stored as a PL bank and the shapes as a PC bank.
		/// The return value is the PL byte count, excluding shapes.
		/// </summary>
		internal static int ExportGFX(GamePanelAmiga panel, CrunchMode crunchMode, out int bitmapWidth, out int bitmapHeight, List<byte> outputBytes = null, List<byte> shapeBytes = null)
		{
			Png bitmap = panel.Bitmap;
			List<System.Drawing.Color> palette = panel.Palette;
			string key = panel.Key;
			GraphicModes gfxMode = panel.Data.GFXMode;
			outputBytes ??= new List<byte>();

			bitmapHeight = bitmap.Height;
			bitmapWidth = bitmap.Width;
			Scorpion_Interface scorpion_Interface = new()
			{
				BPDepth = (BlitzByte)Functions_Drawing.BPDepth(gfxMode),
				IsEHB = (BlitzByte)(gfxMode == GraphicModes.EHB),
				Width = (BlitzWord)bitmapWidth,
				Height = (BlitzWord)bitmapHeight,
				EBWidth = (BlitzWord)(bitmapWidth / 8),
				AbsoluteEBWidth = (BlitzWord)(bitmapWidth / 8 * Functions_Drawing.BPDepth(gfxMode)),
				MemorySize = (BlitzLong)panel.MemorySize
			};
			// TotalColors is set only when the panel overrides the game palette; palette copying
			// is capped at 256 entries.
			if (panel.Data.OverrideGamePalette)
			{
				scorpion_Interface.TotalColors = (BlitzWord)Functions_Drawing.RealColors(gfxMode);
			}

			for (int i = 0; i < Math.Min(256, palette.Count); i++)
			{
				scorpion_Interface.R[i] = (BlitzByte)palette[i].R;
				scorpion_Interface.G[i] = (BlitzByte)palette[i].G;
				scorpion_Interface.B[i] = (BlitzByte)palette[i].B;
			}
			PaletteDictionary paletteDict = Functions_Drawing.GetPaletteDict(palette, gfxMode, false, 0);
			outputBytes.AddRange(Functions.GetBytes(scorpion_Interface, Scorpion_Interface.SizeOf));

			if (panel.Data.PanelSlot == PanelSlot.AmigaSpritePanel)
			{
				Functions_ByteSerialization.AddSprite(outputBytes, palette, bitmap, out int spritesUsed, out _, IScorpionImageExtensions.FullRectangle(bitmap), false, true, 16, null, null);
				if (spritesUsed > 8)
				{
					throw new SimpleException("Too many sprites required for sprite panel " + panel.NumericID);
				}
			}
			else
			{
				Functions_ByteSerialization.AddImageInterleaved(outputBytes, paletteDict, bitmap, gfxMode, IScorpionImageExtensions.FullRectangle(bitmap));
			}

			Compiler_Base.Instance.Cartridge.AddBank("PL", panel.NumericID, outputBytes.ToArray(), crunchMode, "Panel " + key);
			int size = outputBytes.Count;
			if (shapeBytes != null)
			{
				Compiler_Base.Instance.Cartridge.AddBank("PC", panel.NumericID, shapeBytes.ToArray(), crunchMode, "Panel bobs " + key);
			}
			return size;
		}

		/// <summary>
		/// ForceCrunch upgrades NoCrunch to Implode. Background slots are stored as raw PL banks
		/// without memory accounting; other panels go through ExportGFX with their exported bytes
		/// as prefix. The possibly updated label is returned for the caller to store.
		/// </summary>
		private string SavePanel(GamePanelAmiga panel, Compiler_Base compiler, string largestMapGFX, StringBuilder log)
		{
			CrunchMode crunchMode = compiler.Project.CrunchMode;
			if (panel.ForceCrunch && crunchMode == CrunchMode.NoCrunch)
			{
				crunchMode = CrunchMode.Implode;
			}

			List<byte> bytes = panel.Export(out List<byte> shapeBytes);
			if (Functions.IsAmigaBackground(panel.Container.Data.PanelSlot))
			{
				Compiler_Base.Instance.Cartridge.AddBank("PL", panel.NumericID, bytes.ToArray(), crunchMode, "Panel (background)" + panel.Key);
			}
			else
			{
				int size = ExportGFX(panel, crunchMode, out int width, out int height, bytes, shapeBytes);
				if (size > AccountedForMapGFXMemory)
				{
					AccountedForMapGFXMemory = Math.Max(AccountedForMapGFXMemory, size);
					largestMapGFX = "(Panel: " + panel.Key + ")";
				}
				int panelMemory = width * height * Functions_Drawing.BPDepth(panel.Data.GFXMode) / 8;
				Header_Amiga.PanelMemorySize = (uint)Math.Max(panelMemory, (int)Header_Amiga.PanelMemorySize);
			}
			return largestMapGFX;
		}

		/// <summary>
		/// Does nothing for this target.
		/// </summary>
		internal override void ExportProjectNameTable()
		{
		}
	}
}
