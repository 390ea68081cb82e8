/*
 * Builds a Neo Geo cartridge set or CD image from the project, and the whole pipeline runs inside
 * the constructor. It copies a base program ROM, compiles code and runs the exporters. While they
 * run, the exporters call back into the Request methods, which fill the shared FixTiles and
 * SpriteTiles pattern pools and the ADPCM sample store, reusing identical patterns where they can.
 * The program is then patched and the program, fix, sprite, Z80 driver and sample files are
 * written. Each file is pushed under a data area in a MAME software-list description; for CD the
 * code writes text files and runs mkisofs and chdman instead. DefineDataArea must come before the
 * PushRom calls that belong to it.
 */
using Assets.Scripts.Compiler;
using Assets.Scripts.Export.GameBlock;
using Assets.Scripts.Export.GamePanel;
using Assets.Scripts.Export.GameMap;
using Assets.Scripts.ScorpionImage;
using Assets.Scripts.XML.MameNeoGeo;
using BigGustave;
using CaldaZa;
using Scorpion;
using Scorpion.Entities;
using Scorpion.Export;
using Scorpion.Import;
using Scorpion.Import.Tiled;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace Assets.Scripts.Compiler
{
	public class Compiler_NeoGeo : Compiler_MegaNeo
	{
		/// <summary>
		/// Software-list document being built; PushRom always adds to the last data area of its
		/// last part.
		/// </summary>
		private NeoGeoXML xml;

		/// <summary>
		/// For column c of a 16-pixel row, the entry is 15 - 2c, so adding it gives the mirrored
		/// column 15 - c; column 2 adds 11 and becomes 13.
		/// </summary>
		public static int[] xFlipTable = new int[]
		{
			15,
			13,
			11,
			9,
			7,
			5,
			3,
			1,
			-1,
			-3,
			-5,
			-7,
			-9,
			-11,
			-13,
			-15
		};

		/// <summary>
		/// Pool of 8x8 fix-layer patterns; an index into it becomes a fix tile number, which must
		/// fit in 12 bits.
		/// </summary>
		internal List<List<int>> FixTiles = Functions_MegaDrive.CreatePatternList(64, true);

		/// <summary>
		/// Pool of 16x16 sprite patterns; null entries are padding slots that RequestSprite may
		/// later fill.
		/// </summary>
		internal List<List<int>> SpriteTiles = Functions_MegaDrive.CreatePatternList(256, false);

		public Compiler_NeoGeo.ADPCM_Collection ADPCM = new Compiler_NeoGeo.ADPCM_Collection();

		/// <summary>
		/// Running counter handed out by RequestSubframeIndex.
		/// </summary>
		private short subframeIndex = -32767;

		private int ErrorFontId;

		/// <summary>
		/// Bytes pushed into the current data area so far; DefineDataArea resets it.
		/// </summary>
		private int dataAreaSize;

		public Compiler_NeoGeo(bool debugMode, bool isCD) : base(debugMode)
		{
			// The error font must be the first font requested and must land at id 2, because
			// missing fonts fall back to this id.
			this.ErrorFontId = this.RequestFont(ErrorFont, Functions_Drawing.GetPaletteDict(ProjectPalette, GraphicModes.BP8, false, 0));
			if (this.ErrorFontId != 2)
			{
				throw new SimpleException("Font error");
			}
			NeoGeoSoftware neoGeoSoftware = new NeoGeoSoftware
			{
				name = SaveData.ProjectNameSafe,
				description = "Scorpion Engine game for Neo Geo",
				year = DateTime.Now.Year.ToString(),
				publisher = "ValsaVo"
			};
			this.xml = new NeoGeoXML();
			this.xml.software.Add(neoGeoSoftware);
			neoGeoSoftware.sharedfeats = new List<NeoGeoSharedFeat>
			{
				new NeoGeoSharedFeat
				{
					name = "release",
					value = "MVS,AES"
				},
				new NeoGeoSharedFeat
				{
					name = "compatibility",
					value = "MVS,AES"
				}
			};
			NeoGeoPart neoGeoPart = new NeoGeoPart
			{
				name = "cart",
				@interface = "neo_cart"
			};
			neoGeoSoftware.parts.Add(neoGeoPart);
			// The List constructor copies the resource bytes, so the patching below leaves the
			// loaded ROM untouched.
			List<byte> programBytes = new List<byte>(Singleton<ResourceManager>.Instance.neogeorom.bytes);
			this.DefineDataArea("maincpu", 16, "big");
			Compiler_Base.PatchRom_W(programBytes, Project.NGH, 264);
			Compiler_MegaNeo.SetFakeAllocmem(programBytes, 580);
			this.PrecompileCode(Compilers.neogeo);
			this.CompileCode(CrunchMode.NoCrunch);
			GamePanel<Compiler_MegaNeo>.ExportAll(this);
			GameBlock.ExportAll(this, true);
			CartridgeBank imageBank = Assets.Scripts.Export.GameImage.GameImage.ExportAll(this, true);
			CartridgeBank actorBank = global::Scorpion.Export.GameActor.ExportAll(this, null);
			Assets.Scripts.Export.GameMap.GameMap<Compiler_NeoGeo>.ExportAll(this);
			CartridgeBank animationBank = global::Scorpion.Export.GameAnimation.ExportAll(this, null);
			CartridgeBank frameBank = global::Scorpion.Export.GameAnimationFrame.ExportAll(this, null);
			Scorpion_Project_Sound scorpion_Project_Sound = new Scorpion_Project_Sound();
			this.SoundBytes.AddRange(Functions.GetBytes(scorpion_Project_Sound, Scorpion_Project_Sound.SizeOf));
			foreach (GameSound gameSound in this.Sound)
			{
				if (gameSound.Clip != null)
				{
					// Channel is the index of the first lookup entry this sample adds;
					// RequestSample appends one entry for ADPCM-A and two for ADPCM-B.
					gameSound.Channel = this.ADPCM.LookupTable.Count;
					List<byte> sampleBytes = new List<byte>();
					this.SoundBytes.AddRange(gameSound.ConvertToBytes(sampleBytes, Compilers.neogeo, MDSoundDrivers.MDSDRV));
					this.ADPCM.RequestSample(gameSound.IsMusic, gameSound.ID, sampleBytes, gameSound.Clip.frequency);
				}
			}
			this.Cartridge.AddBank("PS", 0, this.SoundBytes.ToArray(), CrunchMode.NoCrunch, "Project sound", -1);
			this.AddProjectHeader(Compilers.neogeo, CrunchMode.NoCrunch);
			ValueTuple<CartridgeBank, CartridgeBank> valueTuple = this.AddMiscData();
			CartridgeBank varBank = valueTuple.Item1;
			CartridgeBank attackBank = valueTuple.Item2;
			this.PatchCartridgeToROM(programBytes, 0, 382);
			this.PatchRedirects(programBytes);
			Compiler_MegaNeo.PostFixROM(programBytes, imageBank, null, frameBank, actorBank, animationBank, varBank, attackBank);
			// The total length is written only after every patch and fix-up, so it reflects the
			// final program size.
			Compiler_Base.PatchRom_L(programBytes, programBytes.Count, 266);
			if (isCD)
			{
				// For CD, the four bytes at 100..103 trade places with those at 104..107 and byte
				// 263 is set to 2; the cartridge build instead swaps every byte pair.
				for (int i = 0; i < 4; i++)
				{
					byte value = programBytes[100 + i];
					programBytes[100 + i] = programBytes[100 + i + 4];
					programBytes[100 + i + 4] = value;
				}
				programBytes[263] = 2;
				this.PushRom("SCORPION.PRG", 0L, "load16_word_swap", programBytes, 0);
			}
			else
			{
				this.SwapWords(programBytes);
				this.PushRom("scorpion.p1", 0L, "load16_word_swap", programBytes, 512);
			}
			// Fix tile numbers share a 16-bit value with a 4-bit palette line at bit 12, so only
			// 4096 tiles can be addressed.
			if (this.FixTiles.Count >= 4096)
			{
				throw new SimpleException("Fix tiles limit exceeded");
			}
			List<byte> fixBytes = new List<byte>();
			foreach (List<int> fixTile in this.FixTiles)
			{
				// Packs each pattern two pixels to a byte, with the first as the low nibble: 3
				// then 5 becomes 0x53, so a 64-value pattern gives 32 bytes.
				for (int j = 0; j < fixTile.Count - 1; j += 2)
				{
					int low = fixTile[j];
					int high = fixTile[j + 1] << 4;
					fixBytes.Add((byte)(low | high));
				}
			}
			this.DefineDataArea("fixed", 0, null);
			if (isCD)
			{
				this.PushRom("SCORPION.FIX", 0L, null, fixBytes, 0);
			}
			else
			{
				this.PushRom("scorpion.s1", 0L, null, fixBytes, 128);
			}
			List<byte>[] planeBytes = new List<byte>[]
			{
				new List<byte>(),
				new List<byte>()
			};
			foreach (List<int> spriteTile in this.SpriteTiles)
			{
				if (spriteTile == null)
				{
					// A padding slot still takes 64 bytes in each plane list, so the sprite
					// numbers after it keep their positions.
					for (int k = 0; k < 64; k++)
					{
						planeBytes[0].Add(0);
						planeBytes[1].Add(1);
					}
				}
				else
				{
					// Quadrants are emitted in the order right-top, right-bottom, left-top,
					// left-bottom; each is 8 rows of four bitplane bytes.
					for (int l = 0; l < 4; l++)
					{
						int xOffset = ((l < 2) ? 8 : 0);
						int yOffset = ((l % 2 == 1) ? 8 : 0);
						for (int m = 0; m < 8; m++)
						{
							for (int n = 0; n < 4; n++)
							{
								int planeBit = 1 << n;
								byte planeByte = 0;
								for (int bit = 0; bit < 8; bit++)
								{
									// Bit b of the plane byte is set when pixel xOffset + b in the
									// row has colour bit n set.
									if ((spriteTile[xOffset + bit + (yOffset + m) * 16] & planeBit) == planeBit)
									{
										planeByte |= (byte)(1 << bit);
									}
								}
								// Planes 0 and 1 go to the first list and planes 2 and 3 to the
								// second, so each list receives 64 bytes per tile.
								planeBytes[n / 2].Add(planeByte);
							}
						}
					}
				}
			}
			this.DefineDataArea("sprites", 0, null);
			if (isCD)
			{
				List<byte> cdSpriteBytes = new List<byte>();
				int count = planeBytes[0].Count;
				// For CD, both plane lists are merged into one file: every byte pair of each list
				// is swapped, and the lists alternate pair by pair.
				for (int num7 = 0; num7 < count; num7 += 2)
				{
					cdSpriteBytes.Add(planeBytes[0][num7 + 1]);
					cdSpriteBytes.Add(planeBytes[0][num7]);
					cdSpriteBytes.Add(planeBytes[1][num7 + 1]);
					cdSpriteBytes.Add(planeBytes[1][num7]);
				}
				this.PushRom("SCORPION.SPR", 0L, "load16_byte", cdSpriteBytes, 0);
			}
			else
			{
				for (int num8 = 0; num8 < 2; num8++)
				{
					// The cartridge build writes two files at offsets 0 and 1 with load16_byte, so
					// the loader interleaves them byte by byte.
					this.PushRom(string.Format("scorpion.c{0}", num8 + 1), (long)num8, "load16_byte", planeBytes[num8], 128);
				}
			}
			string driverFileName = "mzs_driver.m1";
			List<byte> driverBytes = File.ReadAllBytes(Application.streamingAssetsPath + "/plugins/mzs/" + driverFileName).ToList<byte>();
			this.DefineDataArea("audiocpu", 0, null);
			// Three fixed bytes and then the sample lookup table are appended after the driver
			// image.
			driverBytes.Add(3);
			driverBytes.Add(0);
			driverBytes.Add(0);
			this.ADPCM.ExportLookupTable(driverBytes);
			if (isCD)
			{
				this.PushRom("SCORPION.Z80", 0L, null, driverBytes, 0);
			}
			else
			{
				this.PushRom(driverFileName, 0L, null, driverBytes, 256);
			}
			this.DefineDataArea("ymsnd", 0, null);
			if (isCD)
			{
				this.PushRom("SCORPION.PCM", 0L, null, this.ADPCM.VROM, 0);
			}
			else
			{
				this.PushRom("scorpion.v1", 0L, null, this.ADPCM.VROM, 256);
			}
			if (isCD)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("SCORPION.FIX,0,0\r\n");
				stringBuilder.Append("SCORPION.Z80,0,0\r\n");
				stringBuilder.Append("SCORPION.PCM,0,0\r\n");
				stringBuilder.Append("SCORPION.SPR,0,0\r\n");
				stringBuilder.Append("SCORPION.PRG,0,0\r\n");
				// Each IPL.TXT line has the form NAME,0,0 and ends in CRLF.
				Compiler_NeoGeo.GenerateSecurity("IPL.TXT", stringBuilder.ToString());
				Compiler_NeoGeo.GenerateSecurity("ABS.TXT", "Abstracted by SNK corporation");
				Compiler_NeoGeo.GenerateSecurity("BIB.TXT", "Bibliographiced by SNK corporation");
				Compiler_NeoGeo.GenerateSecurity("CPY.TXT", "Copyright by SNK corporation");
				// Old outputs are deleted first; mkisofs packs every file in the output folder,
				// and chdman then reads the CUE that GenerateCUE has just written.
				Functions.SafeDelete(SaveData.CUEPath);
				Functions.SafeDelete(SaveData.ISOPath);
				Functions.SafeDelete(SaveData.CHDPath);
				Functions.ConvertFile("ExportPlatforms/NeoGeoCD/mkisofs", string.Format("-iso-level 1 -o {0}.iso -pad -N -V \"{1}\" *.*", SaveData.ProjectNameSafe, SaveData.ProjectNameSafeShort.ToUpperInvariant()), SaveData.ProjectOutputPath);
				ProjectManager.GenerateCUE(SaveData.CUEPath);
				Functions.ConvertFile("ExportPlatforms/NeoGeoCD/chdman", string.Format("createcd -i {0}.cue -o {0}.chd", SaveData.ProjectNameSafe), SaveData.ProjectOutputPath);
			}
			else
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(NeoGeoXML));
				using (UTF8StringWriter utf8StringWriter = new UTF8StringWriter())
				{
					XmlWriterSettings settings = new XmlWriterSettings
					{
						Indent = true,
						Encoding = Encoding.UTF8
					};
					XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
					// An empty prefix and namespace keep the serializer from adding xmlns
					// attributes to the root element.
					xmlSerializerNamespaces.Add("", "");
					byte[] bytes;
					using (XmlWriter xmlWriter = XmlWriter.Create(utf8StringWriter, settings))
					{
						xmlWriter.WriteDocType("softwarelist", null, "softwarelist.dtd", null);
						xmlSerializer.Serialize(xmlWriter, this.xml, xmlSerializerNamespaces);
						bytes = Encoding.UTF8.GetBytes(utf8StringWriter.ToString());
					}
					File.WriteAllBytes(SaveData.ProjectOutputNeoHashPath, bytes);
				}
			}
			base.Finished();
		}

		/// <summary>
		/// Appends a data area to the last part with size 0x000000; width is written only when
		/// positive, and the running size is reset so PushRom counts only this area's files.
		/// </summary>
		private void DefineDataArea(string name, int width = 0, string endianness = null)
		{
			NeoGeoDataArea neoGeoDataArea = new NeoGeoDataArea
			{
				name = name,
				endianness = endianness,
				size = Compiler_NeoGeo.FormatHex(0L)
			};
			if (width > 0)
			{
				neoGeoDataArea.width = width.ToString();
			}
			this.dataAreaSize = 0;
			this.xml.software.Last<NeoGeoSoftware>().parts.Last<NeoGeoPart>().dataareas.Add(neoGeoDataArea);
		}

		private static void GenerateSecurity(string title, string text)
		{
			// Appends byte 26 (Ctrl-Z) after the ASCII text.
			List<byte> list = Encoding.ASCII.GetBytes(text).ToList<byte>();
			list.Add(26);
			File.WriteAllBytes(SaveData.ProjectOutputPath + title, list.ToArray());
		}

		/// <summary>
		/// Cuts the image into `columns` equal vertical strips and reads each strip in rows of 8
		/// pixels, left to right and top to bottom. The ordered list of patterns goes to
		/// FindOrAddFixTileRange, and its result is returned.
		/// </summary>
		internal int RequestFixPatternDataTable(Png bm, PaletteDictionary paletteDictionary, int columns)
		{
			List<List<int>> list = new List<List<int>>();
			int num = bm.Width / columns;
			for (int i = 0; i < columns; i++)
			{
				for (int j = 0; j < bm.Height; j += 8)
				{
					for (int k = 0; k < num; k += 8)
					{
						list.Add(Compiler_NeoGeo.GetFixPattern(bm, paletteDictionary, k + i * num, j, out _));
					}
				}
			}
			return Functions_NeoGeo.FindOrAddFixTileRange(this.FixTiles, list);
		}

		public int RequestFixPattern(Png bitmap, PaletteDictionary palette, int x, int y, int startingPaletteLine, bool alwaysAdd = false)
		{
			int num;
			// GetFixPattern reports the highest raw colour index, while the pattern itself keeps
			// only the low 4 bits of each pixel.
			List<int> fixPattern = Compiler_NeoGeo.GetFixPattern(bitmap, palette, x, y, out num);
			int result;
			if (alwaysAdd)
			{
				// When alwaysAdd is set, the pattern is appended without searching for a match,
				// and the result carries no palette bits.
				this.FixTiles.Add(fixPattern);
				result = this.FixTiles.Count - 1;
			}
			else
			{
				// The palette line is maxColor / 16 plus the starting line, placed at bit 12: a
				// max index of 37 with a start line of 1 gives 0x3000 ORed with the tile index.
				result = ((num >> 4) + startingPaletteLine << 12 | Functions_NeoGeo.FindOrAddFixTile(this.FixTiles, fixPattern));
			}
			return result;
		}

		private static List<int> GetFixPattern(Png bitmap, PaletteDictionary palette, int x, int y, out int maxColor)
		{
			List<int> list = new List<int>();
			maxColor = 0;
			// Column pairs are read in the order x+4..5, x+6..7, x+0..1, x+2..3, each pair for
			// rows 0..7, so the fix packing turns each pair into one byte.
			for (int i = 4; i >= 0; i -= 4)
			{
				for (int j = 0; j < 4; j += 2)
				{
					for (int k = 0; k < 8; k++)
					{
						for (int l = 0; l < 2; l++)
						{
							byte b;
							palette.TryGetIndex(bitmap, x + j + i + l, y + k, 16, out b, false, false);
							maxColor = Math.Max(maxColor, (int)b);
							list.Add(b & 15);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Alignment is given in KiB, and 0 means no padding; with 128 KiB, a 1000-byte list is
		/// padded with zeros to 131072 bytes.
		/// </summary>
		private void Align(List<byte> programBytes, int alignment)
		{
			if (alignment != 0)
			{
				alignment *= 1024;
				while (programBytes.Count % alignment != 0)
				{
					programBytes.Add(0);
				}
			}
		}

		private void SwapWords(List<byte> bytes)
		{
			// The count must be even, or bytes[i + 1] runs past the end on the last pair.
			for (int i = 0; i < bytes.Count; i += 2)
			{
				byte b = bytes[i];
				bytes[i] = bytes[i + 1];
				bytes[i + 1] = b;
			}
		}

		private void PushRom(string path, long offset, string loadFlag, List<byte> bytes, int alignmentKiB)
		{
			// An empty list gets one zero byte, so no file is written with zero length; the
			// caller's list is changed in place.
			if (bytes.Count == 0)
			{
				bytes.Add(0);
			}
			this.Align(bytes, alignmentKiB);
			File.WriteAllBytes(SaveData.ProjectOutputPath + path, bytes.ToArray());
			NeoGeoRom neoGeoRom = new NeoGeoRom
			{
				offset = Compiler_NeoGeo.FormatHex(offset),
				loadflag = loadFlag
			};
			neoGeoRom.Configure(SaveData.ProjectOutputPath + path);
			NeoGeoDataArea neoGeoDataArea = this.xml.software.Last<NeoGeoSoftware>().parts.Last<NeoGeoPart>().dataareas.Last<NeoGeoDataArea>();
			// The data area's size is a running total over all files pushed into it since
			// DefineDataArea.
			this.dataAreaSize += bytes.Count;
			neoGeoDataArea.size = Compiler_NeoGeo.FormatHex((long)this.dataAreaSize);
			neoGeoDataArea.roms.Add(neoGeoRom);
		}

		public static string FormatSize(string path)
		{
			return Compiler_NeoGeo.FormatHex(new FileInfo(path).Length);
		}

		public static string FormatHex(long value)
		{
			// Lowercase hex with at least six digits, so 4096 gives "0x001000".
			return "0x" + value.ToString("x6");
		}

		internal static string FormatCRC(string path)
		{
			return Functions_ByteSerialization.CountCrc(File.ReadAllBytes(path)).ToString("x");
		}

		internal static string FormatSHA(string path)
		{
			string result;
			using (HashAlgorithm hashAlgorithm = SHA1.Create())
			{
				// SHA-1 of the file as lowercase hex with no separators.
				result = BitConverter.ToString(hashAlgorithm.ComputeHash(File.ReadAllBytes(path))).ToLowerInvariant().Replace("-", "");
			}
			return result;
		}

		internal void AlignSprites(int alignment)
		{
			// Alignment must be positive; padding slots are nulls that RequestSprite can claim
			// later.
			while (this.SpriteTiles.Count % alignment != 0)
			{
				this.SpriteTiles.Add(null);
			}
		}

		internal int RequestSprite(List<int> newSprite, int palette)
		{
			// Scans the pool in order and claims the first null slot; only tiles before that slot
			// are compared, under no flip, x flip, y flip and both. A match returns its index with
			// the flip bits, and with no match the sprite is appended.
			for (int i = 0; i < this.SpriteTiles.Count; i++)
			{
				List<int> list = this.SpriteTiles[i];
				if (list == null)
				{
					this.SpriteTiles[i] = newSprite;
					return this.SpriteRequestResult(i, palette, 0, 0, 0);
				}
				for (int j = 0; j < 2; j++)
				{
					for (int k = 0; k < 2; k++)
					{
						bool flag2 = true;
						for (int l = 0; l < list.Count; l++)
						{
							if (list[l] != newSprite[this.FlipAddress(l, k, j)])
							{
								flag2 = false;
								break;
							}
						}
						if (flag2)
						{
							return this.SpriteRequestResult(i, palette, k, j, 0);
						}
					}
				}
			}
			int count = this.SpriteTiles.Count;
			this.SpriteTiles.Add(newSprite);
			return this.SpriteRequestResult(count, palette, 0, 0, 0);
		}

		/// <summary>
		/// x flip mirrors the column and y flip maps row r to 15 - r. For i = 18 (row 1, column 2),
		/// x flip gives 29, and y flip then gives 13 + 240 - 16 = 237, which is row 14, column 13.
		/// </summary>
		private int FlipAddress(int i, int xflip, int yflip)
		{
			if (xflip == 1)
			{
				i += Compiler_NeoGeo.xFlipTable[i & 15];
			}
			if (yflip == 1)
			{
				int column = i & 15;
				int row = i >> 4;
				i = column + 240 - (row << 4);
			}
			return i;
		}

		private int SpriteRequestResult(int value, int palette, int xflip = 0, int yflip = 0, int animFrameCount = 0)
		{
			// Index bits 16..19 move to bits 20..23, the flips go to bits 16 and 17, the frame
			// count is ORed in from bit 16, and the palette goes from bit 24. The two 16-bit
			// halves are then swapped: index 5, palette 3 and x flip build 0x03010005 and return
			// 0x00050301.
			int num = value & 65535;
			int num2 = (value << 4 & 15728640) | num | (xflip << 16) | (yflip << 17) | (animFrameCount << 16) | (palette << 24);
			return num2 >> 16 | num2 << 16;
		}

		public int RequestSprite(PaletteDictionary palDictionary, IScorpionImage image, int palette, int x, int y, bool xFlipped)
		{
			// Reads a 16x16 block row by row into palette indices, honouring xFlipped, and then
			// shares or stores it through RequestSprite.
			List<int> list = new List<int>();
			for (int i = 0; i < 16; i++)
			{
				for (int j = 0; j < 16; j++)
				{
					byte item;
					palDictionary.TryGetIndex(image, x + j, y + i, 16, out item, xFlipped, false);
					list.Add((int)item);
				}
			}
			return this.RequestSprite(list, palette);
		}

		public int RequestTileSprite(PaletteDictionary basePaletteDictionary, PaletteDictionary[] subPaletteDictionaries, List<Png> pngs, List<int> tiles, List<TiledData> tileData, int animFrameCount = 0)
		{
			int result;
			if (pngs.Count == 0)
			{
				result = 0;
			}
			else
			{
				// The sprite starts as 256 zeros, and each layer overwrites only the pixels it
				// resolves, so later layers cover earlier ones.
				List<int> list = Enumerable.ToList<int>(new int[256]);
				int paletteLine = 0;
				for (int i = 0; i < pngs.Count; i++)
				{
					Png png = pngs[i];
					int tilesPerRow = png.Width / 16;
					// Tile numbers count left to right in rows of 16x16 cells: tile 7 in a
					// 64-pixel-wide image is at x 48, y 16.
					int sourceX = tiles[i] % tilesPerRow * 16;
					int sourceY = tiles[i] / tilesPerRow * 16;
					PaletteDictionary dictionaryForPaletteLines = PaletteDictionary.GetDictionaryForPaletteLines(Compilers.neogeo, tileData[i], basePaletteDictionary, subPaletteDictionaries, ref paletteLine, 0, 0);
					int maxIndex = 0;
					for (int j = 0; j < 16; j++)
					{
						for (int k = 0; k < 16; k++)
						{
							byte pindex;
							if (dictionaryForPaletteLines.TryGetIndex(png, sourceX + k, sourceY + j, 16, out pindex, false, false))
							{
								list[k + j * 16] = (int)pindex;
								maxIndex = Math.Max(maxIndex, (int)pindex);
							}
						}
					}
					// The palette line rises to cover the highest index used, at 16 colours per
					// line.
					paletteLine = Math.Max(paletteLine, maxIndex / 16);
				}
				// Animated tiles are always appended without looking for a match, and their frame
				// count goes into the result.
				if (animFrameCount > 0)
				{
					int count = this.SpriteTiles.Count();
					this.SpriteTiles.Add(list);
					result = this.SpriteRequestResult(count, paletteLine, 0, 0, animFrameCount);
				}
				else
				{
					result = this.RequestSprite(list, paletteLine);
				}
			}
			return result;
		}

		internal override int NameTableLookupSizeBytes
		{
			get
			{
				return 4;
			}
		}

		internal short RequestSubframeIndex(short sprites)
		{
			// Returns the current counter and moves it forward by the number of sprites requested.
			short result = this.subframeIndex;
			this.subframeIndex += sprites;
			return result;
		}

		internal int RequestNumberFont(string font, PaletteDictionary paletteDict)
		{
			int result;
			if (string.IsNullOrEmpty(font) || !Singleton<Manager>.Instance.NumberFontDictionary.ContainsKey(font))
			{
				// The fallback is 16 tiles into the error font's 64-tile range.
				result = this.ErrorFontId + 16;
			}
			else
			{
				result = this.RequestNumberFont(Singleton<Manager>.Instance.NumberFontDictionary[font].AsPNG, paletteDict);
			}
			return result;
		}

		internal int RequestFont(string font, PaletteDictionary paletteDict)
		{
			int result;
			if (string.IsNullOrEmpty(font) || !Singleton<Manager>.Instance.FontDictionary.ContainsKey(font))
			{
				result = this.ErrorFontId;
			}
			else
			{
				result = this.RequestFont(Singleton<Manager>.Instance.FontDictionary[font].AsPNG, paletteDict);
			}
			return result;
		}

		internal int RequestFont(Png img, PaletteDictionary paletteDict)
		{
			// The image is a grid of 32 by 7 cells; only the first two rows are taken, and the 8x8
			// top-left of each cell gives 64 glyphs.
			int charWidth = img.Width / 32;
			int charHeight = img.Height / 7;
			List<List<int>> fixList = new List<List<int>>();
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 32; j++)
				{
					fixList.Add(Compiler_NeoGeo.GetFixPattern(img, paletteDict, charWidth * j, charHeight * i, out _));
				}
			}
			return Functions_NeoGeo.FindOrAddFixTileRange(this.FixTiles, fixList);
		}

		internal int RequestNumberFont(Png img, PaletteDictionary paletteDict)
		{
			// The image is split into 10 equal cells across, and one 8x8 pattern is taken from the
			// top of each.
			int num = img.Width / 10;
			List<List<int>> fixList = new List<List<int>>();
			for (int i = 0; i < 10; i++)
			{
				fixList.Add(Compiler_NeoGeo.GetFixPattern(img, paletteDict, num * i, 0, out _));
			}
			return Functions_NeoGeo.FindOrAddFixTileRange(this.FixTiles, fixList);
		}

		/// <summary>
		/// Collects encoded samples into one sample ROM image and keeps the lookup table that the
		/// sound driver receives.
		/// </summary>
		public class ADPCM_Collection
		{
			public List<byte> VROM = new List<byte>();

			public List<Compiler_NeoGeo.ADPCM_Collection.LookupTableData> LookupTable = new List<Compiler_NeoGeo.ADPCM_Collection.LookupTableData>();

			public void ExportLookupTable(List<byte> bytes)
			{
				// One count byte, then Start and End for each entry as 16-bit little-endian
				// values.
				bytes.Add((byte)this.LookupTable.Count);
				foreach (Compiler_NeoGeo.ADPCM_Collection.LookupTableData lookupTableData in this.LookupTable)
				{
					bytes.Add((byte)lookupTableData.Start);
					bytes.Add((byte)(lookupTableData.Start >> 8));
					bytes.Add((byte)lookupTableData.End);
					bytes.Add((byte)(lookupTableData.End >> 8));
				}
			}

			public void RequestSample(bool adpcmb, string id, List<byte> bytes, long hz)
			{
				string wavPath = Application.temporaryCachePath + "/" + id + ".wav";
				File.WriteAllBytes(wavPath, bytes.ToArray());
				if (adpcmb)
				{
					bytes = Functions.ConvertFileToBytes("plugins/adpcm/ADPCMb_Encode.exe", "-e \"" + wavPath + "\"", id);
				}
				else
				{
					bytes = Functions.ConvertFileToBytes("plugins/adpcm/adpcma_32.exe", "\"" + wavPath + "\"", id);
				}
				// Encoded output is padded with 128 up to a multiple of 256 bytes, since table
				// addresses count in 256-byte units.
				while ((bytes.Count & 255) != 0)
				{
					bytes.Add(128);
				}
				if (!adpcmb)
				{
					int count = bytes.Count;
					if (count > 1048576)
					{
						throw new SimpleException("ADPCM-A samples must be less than 1mb when encoded, check " + id);
					}
					// Pads with zeros until the sample no longer crosses a 1 MiB boundary: with
					// 983040 bytes stored and a 131072-byte sample, the padding reaches 1048576.
					while (this.VROM.Count >> 20 != this.VROM.Count + count >> 20)
					{
						this.VROM.Add(0);
					}
				}
				Compiler_NeoGeo.ADPCM_Collection.LookupTableData lookupTableData = new Compiler_NeoGeo.ADPCM_Collection.LookupTableData
				{
					Start = this.VROM.Count / 256
				};
				this.LookupTable.Add(lookupTableData);
				this.VROM.AddRange(bytes);
				// End is the final 256-byte unit minus 2: a 1024-byte sample starting at 0 gives
				// Start 0 and End 2.
				lookupTableData.End = this.VROM.Count / 256 - 2;
				if (adpcmb)
				{
					// ADPCM-B adds a second entry that holds a rate value rather than an address;
					// 22050 Hz gives 22050 * 65535 / 55555 = 26011.
					lookupTableData = new Compiler_NeoGeo.ADPCM_Collection.LookupTableData
					{
						Start = (int)(hz * 65535L / 55555L),
						End = 65488
					};
					this.LookupTable.Add(lookupTableData);
				}
			}

			/// <summary>
			/// Start and End are either 256-byte unit addresses in the sample ROM or, in an ADPCM-B
			/// second entry, the rate value and 65488.
			/// </summary>
			public class LookupTableData
			{
				public int Start;

				public int End;
			}
		}
	}
}
