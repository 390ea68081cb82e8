/*
 * Decodes a planar sprite bank into palette colours and per-sprite bitmaps, then exports them as
 * PNG frames plus JSON animation strips. The constructor reads a 12-bit palette from the last 64
 * bytes of the file. It then walks the sprite records from byte 6: each record is a 10-byte header
 * followed by bitplane data. With readTiles set, every sprite is painted into one shared TileMap
 * grid. Otherwise each sprite gets its own Image and PixelData. RequestAnimation collects entries
 * in AnimationRequests that ExportTo later writes out, so requests must be made before exporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Assets.Scripts;
using Scorpion.Entities;
using System.Collections;

namespace Scorpion.Import
{
	public class AMSP_Anim
	{
		/// <summary>
		/// FirstFrame is 1-based: ExportTo subtracts one to index SpriteList.
		/// </summary>
		public int FirstFrame;
		public int TotalFrames;
		/// <summary>
		/// Copied unchanged into each exported frame's Duration.
		/// </summary>
		public int FrameDelay = 5;
		public string Name;
		public bool Flipped;
		public bool PreventMovement;
		public string OnFinish;
	}

	public class AMSP
	{
		/// <summary>
		/// The number of sprite cells per row in TileMap.
		/// </summary>
		public const int TilesPerRow = 20;

		public Bitmap TileMap;
		public int NumOfTiles;
		public string Name;

		public List<Color> PaletteList = new List<Color>();
		public List<AMSP_Sprite> SpriteList = new List<AMSP_Sprite>();
		public List<AMSP_Anim> AnimationRequests = new List<AMSP_Anim>();

		public AMSP(string path, bool readTiles = false)
		{
			Name = Path.GetFileNameWithoutExtension(path).Replace("-","_");
			byte[] gfxBytes = File.ReadAllBytes(path);
			// 64 bytes is enough for the fixed header reads and the palette at the end of the
			// file.
			CheckRange(gfxBytes, 0, 64);

			// BitArray numbers the bits within each byte from least significant up, so the pixel
			// loop below reverses the bit order.
			BitArray bits = new BitArray(gfxBytes);

			NumOfTiles = Functions_ByteSerialization.BytesToWord(gfxBytes[4], gfxBytes[5]);

			// Bytes 6–11 also form the first sprite's header. Here they size the TileMap cells.
			// Width is stored in 16-pixel units.
			int tileWidth = Functions_ByteSerialization.BytesToWord(gfxBytes[6], gfxBytes[7]) * 16;
			int tileHeight = Functions_ByteSerialization.BytesToWord(gfxBytes[8], gfxBytes[9]);
			int bitDepth = Functions_ByteSerialization.BytesToWord(gfxBytes[10], gfxBytes[11]);

			int paletteOffset = gfxBytes.Length-64;

			for (int i = 0; i < 32; i++)
			{
				// Each 2-byte entry holds three 4-bit values, and each is doubled into 8 bits by
				// repeating the nibble. Bytes 0x0A,0xBC give R=0xAA, G=0xBB, B=0xCC.
				int R = gfxBytes[paletteOffset];
				R = R << 4 | R;
				int G = gfxBytes[paletteOffset + 1] >> 4;
				G = G << 4 | G;
				int B = gfxBytes[paletteOffset + 1] & 0xf;
				B = B << 4 | B;

				PaletteList.Add(Color.FromArgb(255, R, G, B));
				paletteOffset += 2;
			}

			// Six bitplanes can address 64 colours, so 32 half-brightness copies of the base
			// colours are added as indices 32–63.
			if(bitDepth == 6)
			{
				for(int i = 0; i < 32; i++)
				{
					PaletteList.Add(Color.FromArgb(255, PaletteList[i].R / 2, PaletteList[i].G / 2, PaletteList[i].B / 2));
				}
			}

			// Colour index 0 keeps its RGB but becomes fully transparent.
			PaletteList[0] = Color.FromArgb(0, PaletteList[0]);


			int currentChecking;

			if (readTiles)
			{
				// Rows are counted for NumOfTiles + 1 cells, leaving room for the black square
				// drawn after the last tile. 40 tiles give (41 + 19) / 20 = 3 rows.
				int tileRowAmount = (this.NumOfTiles + 1 + TilesPerRow - 1) / TilesPerRow;
				TileMap = new Bitmap(TilesPerRow * tileWidth, tileRowAmount * tileHeight);

			}
			currentChecking = 6;

			for (int I = 0; I < NumOfTiles; I++)
			{
				CheckRange(gfxBytes, currentChecking, 10);
				tileWidth = Functions_ByteSerialization.BytesToWord(gfxBytes[currentChecking], gfxBytes[currentChecking + 1]) * 16;
				tileHeight = Functions_ByteSerialization.BytesToWord(gfxBytes[currentChecking + 2], gfxBytes[currentChecking + 3]);
				bitDepth = Functions_ByteSerialization.BytesToWord(gfxBytes[currentChecking + 4], gfxBytes[currentChecking + 5]);
				int hotspotX = Functions_ByteSerialization.BytesToWord(gfxBytes[currentChecking + 6], gfxBytes[currentChecking + 7]);
				int hotspotY = Functions_ByteSerialization.BytesToWord(gfxBytes[currentChecking + 8], gfxBytes[currentChecking + 9]);

				currentChecking += 10;
				// Plane data is width × height × depth bits. The long cast keeps the product from
				// overflowing.
				CheckRange(gfxBytes, currentChecking, (long)tileWidth * tileHeight * bitDepth / 8);

				AMSP_Sprite sprite = new AMSP_Sprite(tileWidth, tileHeight, hotspotX, hotspotY);

				SpriteList.Add(sprite);

				// The cell position uses the current sprite's size, while TileMap was sized from
				// the first sprite's. A sprite larger than the first can therefore overrun the
				// map, which the check below turns into an exception.
				int baseOffsetx = (I % TilesPerRow) * tileWidth;
				int baseOffsetY = (I / TilesPerRow) * tileHeight;

				if (readTiles && ((long)baseOffsetx + tileWidth > TileMap.Width || (long)baseOffsetY + tileHeight > TileMap.Height))
				{
					throw new SimpleException("Could not read sprite bank");
				}

				for (int x = 0; x < tileWidth; x++)
				{
					for (int y = 0; y < tileHeight; y++)
					{
						int colourIndex = 0;
						int offset = x + y * tileWidth;

						for (int p = 0; p < bitDepth; p++)
						{
							// Planes are stored one after another, each width × height bits in
							// row-major order. Plane p supplies bit p of the colour index. For a
							// 16×2 sprite, pixel (3,1) is bit 19 of plane 0 and bit 19 + 32 of
							// plane 1.
							int bitIndex = ((currentChecking * 8) + offset) + (p * tileWidth * tileHeight);
							// Converts a most-significant-first bit number to BitArray's order.
							// Bit 9 becomes 8 + (7 − 1) = 14.
							int bitArrayIndex = 8 * (bitIndex / 8) + (7 - (bitIndex % 8));
							if (bits[bitArrayIndex])
							{
								colourIndex += 1 << p;
							}
						}
						// With five planes, indices 32–63 exist only if the six-plane
						// half-brightness entries were added. Otherwise this throws.
						if (colourIndex >= this.PaletteList.Count)
						{
							throw new SimpleException("Could not read sprite bank");
						}
						if (readTiles)
						{
							this.TileMap.SetPixel(x + baseOffsetx, y + baseOffsetY, this.PaletteList[colourIndex]);
						}
						else
						{
							sprite.Image.SetPixel(x, y, this.PaletteList[colourIndex]);
							sprite.PixelData[x,y] = colourIndex;
						}
					}
				}
				// Skips past this sprite's plane data to the next 10-byte header.
				currentChecking += tileWidth * tileHeight * bitDepth / 8;
			}


			if (readTiles)
			{
				// Fills the extra cell after the last tile with a 16×16 black square. The cell is
				// placed using the last sprite's width and height.
				int baseOffsetx = (NumOfTiles % TilesPerRow) * tileWidth;
				int baseOffsetY = (NumOfTiles / TilesPerRow) * tileHeight;
				for (int x = 0; x < 16; x++)
				{
					for (int y = 0; y < 16; y++)
					{
						TileMap.SetPixel(x + baseOffsetx, y + baseOffsetY, Color.Black);
					}
				}
			}
		}

		private static void CheckRange(byte[] bytes, long offset, long count)
		{
			if (offset < 0 || count < 0 || offset + count > bytes.Length)
			{
				throw new SimpleException("Could not read sprite bank");
			}
		}

		public int Height
		{
			get
			{
				int height = 0;
				foreach(AMSP_Sprite sprite in SpriteList)
				{
					height = Math.Max(height, sprite.Image.Height);
				}
				return height;
			}
		}

		public int Width
		{
			get
			{
				int width = 0;
				foreach (AMSP_Sprite sprite in SpriteList)
				{
					width = Math.Max(width, sprite.Image.Width);
				}
				return width;
			}
		}

		internal void ExportTo(string path)
		{
			// Outputs go into a subfolder named after the bank, which is created if it is missing.
			path += "//" + Name + "//";
			Directory.CreateDirectory(path);
			for (int i = 0; i < SpriteList.Count; i++)
			{
				AMSP_Sprite sprite = SpriteList[i];
				// Three-digit zero-padded index, such as 007.png. The animation frames below
				// reference the same names.
				string filename = i.ToString("D3") + ".png";
				sprite.Image.Save(path + filename);
			}
			foreach (AMSP_Anim animreq in AnimationRequests)
			{
				AnimationStrip anim = new AnimationStrip();
				anim.PreventMovement = animreq.PreventMovement;
				anim.OnFinish = animreq.OnFinish;
				for (int F = 0; F < animreq.TotalFrames; F++)
				{
					// A FirstFrame of 1 maps to sprite 0, so to 000.png.
					int imgindex = animreq.FirstFrame - 1 + F;
					AMSP_Sprite sprite = SpriteList[imgindex];
					Frame newframe = new Frame();
					newframe.Path = imgindex.ToString("D3") + ".png";
					newframe.XFlipped = animreq.Flipped;
					newframe.Duration = animreq.FrameDelay;
					// Frame handles are the negated sprite hotspot.
					newframe.HandleX = -sprite.HotspotX;
					newframe.HandleY = -sprite.HotspotY;
					anim.Frames.Add(newframe);
				}
				File.WriteAllText(path + "//" + Name + "_" + animreq.Name + ".animstrip", JsonConvert.SerializeObject(anim));
			}
		}

		internal string RequestAnimation(AMSP_Anim animRequest, bool preventMovement, bool force, string onFinish = "")
		{
			animRequest.OnFinish = onFinish;
			animRequest.PreventMovement = preventMovement;
			animRequest.Name = animRequest.Name.ToLowerInvariant();

			// Mutates the caller's request. FirstFrame is clamped to the sprite count, then
			// TotalFrames shrinks until the last frame fits. With 10 sprites, FirstFrame 8 and
			// TotalFrames 5 become 8 and 3.
			animRequest.FirstFrame = Math.Min(animRequest.FirstFrame, this.SpriteList.Count);

			while (animRequest.FirstFrame + animRequest.TotalFrames - 1 > this.SpriteList.Count)
			{
				animRequest.TotalFrames--;

			}
			if (!force)
			{
				// Without force, an identical existing request is reused and its name is returned.
				// The name is not part of the comparison.
				AMSP_Anim existingAnimReq = AnimationRequests.FirstOrDefault(p => p.FirstFrame == animRequest.FirstFrame && p.TotalFrames == animRequest.TotalFrames && p.FrameDelay == animRequest.FrameDelay && p.Flipped == animRequest.Flipped && p.PreventMovement == animRequest.PreventMovement && p.OnFinish == animRequest.OnFinish);
				if(existingAnimReq != null)
				{
					return existingAnimReq.Name;
				}
			}

			// Names were lowercased above, so names that differ only in case count as duplicates
			// and throw.
			AMSP_Anim requestWithName = AnimationRequests.FirstOrDefault(p => p.Name == animRequest.Name);
			if (requestWithName != null)
			{
				throw new SimpleException("Animation request error for " + animRequest.Name);
			}
			AnimationRequests.Add(animRequest);
			return animRequest.Name;
		}
	}

	public class AMSP_Sprite
	{
		/// <summary>
		/// Palette indices per pixel. These are filled only when the bank is read without
		/// readTiles.
		/// </summary>
		public int[,] PixelData;

		public int HotspotX;
		public int HotspotY;
		public Bitmap Image;

		public int foreground;
		public int var2;
		public int var3;
		public int collision;
		public int var5;
		public int var6;

		public AMSP_Sprite(int width, int height, int hotspotX, int hotspotY)
		{
			PixelData = new int[width, height];
			Image = new Bitmap(width, height);

			HotspotX = hotspotX;
			HotspotY = hotspotY;
		}
	}

}
