/*
 * Loads an IFF FORM image of the ILBM (planar) or PBM (chunky) type into an 8-bit indexed Bitmap.
 * Load checks the FORM header and form type, then walks the chunks. BMHD fills the size, depth,
 * mask and compression fields of one ILBMdata, CMAP stores its raw RGB triples, and BODY builds
 * the bitmap from that state. BMHD and CMAP must therefore come before BODY in the file, or
 * ReadBody works with zero dimensions or a default palette. The result is null when the form type
 * does not match or no BODY chunk is found.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Scorpion.Import
{
	public class ILBM
	{
		private static byte[] FORM_ID = { 0x46, 0x4F, 0x52, 0x4D }; // FORM
		private static byte[] PBM_ID = { 0x50, 0x42, 0x4D, 0x20 }; // PBM_
		private static byte[] ILBM_ID = { 0x49, 0x4C, 0x42, 0x4D };// ILBM
		private static byte[] BMHD_ID = { 0x42, 0x4D, 0x48, 0x44 };// BMHD
		private static byte[] BODY_ID = { 0x42, 0x4F, 0x44, 0x59 }; // BODY
		private static byte[] CMAP_ID = { 0x43, 0x4D, 0x41, 0x50 }; // CMAP
		private static byte[] CRGN_ID = { 0x43, 0x52, 0x47, 0x4E }; // CRGN
		// Conversion routines
		private static int Read32(System.IO.BinaryReader r)
		{
			byte[] buff = r.ReadBytes(4);
			return buff[0] << 24 | buff[1] << 16 | buff[2] << 8 | buff[3];
		}
		private static int Read16(System.IO.BinaryReader r)
		{
			byte[] buff = r.ReadBytes(2);
			return buff[0] << 8 | buff[1];
		}
		/// <summary>
		/// Compares only the first four bytes, so both arrays need at least four elements.
		/// </summary>
		private static bool CheckID(byte[] id1, byte[] id2)
		{
			bool same = true;
			for (int i = 0; i < 4; i++)
			{
				if (id1[i] != id2[i])
				{
					same = false;
					break;
				}
			}
			return same;
		}
		public static System.Drawing.Bitmap Load(string filename)
		{
			System.Drawing.Bitmap bm = null;
			using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
			{
				using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
				{
					ILBMdata imgdata = new ILBMdata();
					byte[] id = br.ReadBytes(4);
					if (CheckID(id, FORM_ID))
					{
						// Skips the FORM length field; the chunk loop is bounded by the stream
						// length instead.
						br.BaseStream.Seek(4, System.IO.SeekOrigin.Current);
						byte[] read = br.ReadBytes(4);
						/* Check if PBM or ILBM */
						if (!CheckID(read, PBM_ID) && !CheckID(read, ILBM_ID))
							return null;
						imgdata.IsChunky = CheckID(read, PBM_ID);
						// Keeps reading chunks while at least two bytes remain in the stream.
						while (br.BaseStream.Position < br.BaseStream.Length - 1)
						{
							/* Read chunks */
							id = br.ReadBytes(4);
							int size = Read32(br);
							// Remembers where the chunk data starts so the seek after the handlers
							// can land on the next chunk, however much a handler consumed. Chunk
							// data is padded to an even length, so a 7-byte chunk advances 8
							// bytes.
							long curpos = br.BaseStream.Position;
							if (CheckID(id, BMHD_ID))
							{
								imgdata.ReadBMHD(br, size);
							}
							else if (CheckID(id, BODY_ID))
							{
								bm = imgdata.ReadBody(br, size);
							}
							else if (CheckID(id, CMAP_ID))
							{
								imgdata.colormap = br.ReadBytes(size);
							}
							/* Skip what's not read for peace of mind */
							br.BaseStream.Seek(curpos + size + (size & 1), System.IO.SeekOrigin.Begin);
						}
					}
				}
			}
			return bm;
		}
		/// <summary>
		/// The order matches the BMHD masking byte, which ReadBMHD casts directly: 0 None, 1
		/// Masked, 2 Transparent, 3 Lasso.
		/// </summary>
		public enum Mask
		{
			None, Masked, Transparent, Lasso
		}
		/// <summary>
		/// Carries the header and palette state between the chunk calls that Load makes on one
		/// instance.
		/// </summary>
		protected internal class ILBMdata
		{
			readonly uint[] palette = new uint[256];
			int Width, Height;
			int BitsPerPixel;
			bool IsCompressed;
			Mask MaskType;
			internal bool IsChunky;
			internal byte[] colormap; // palette info
			/// <summary>
			/// Static, so it is shared by all loads; ReadBody resets it and then sets it to the
			/// index of the last full colormap triple.
			/// </summary>
			internal static int lastMaxPalette = 0;
			/* Decompresses a RLE compressed ILBM file */
			private byte[] Decompress(System.IO.BinaryReader r, int size, byte[] body)
			{
				// This is PackBits run-length decoding. A control byte from 0 to 127 copies the
				// next c+1 bytes literally. A byte above 128 repeats the following byte 257-c
				// times, so 0xFE gives 3 copies. A control byte of 128 emits nothing. The output
				// is sized by the caller as row length times height.
				byte[] decomp = new byte[size];
				int i = 0; // Array position in compressed data
				int dst = 0; // Array position in decompressed data
				try
				{
					while (i < body.Length)
					{
						int c = body[i++];
						if (c <= 127)
						{
							/* Copy data literally */
							++c;
							Array.Copy(body, i, decomp, dst, c);
							/* Increment our array positions by amount copied */
							i += c;
							dst += c;
						}
						else if (c > 128)
						{
							/* Repeat the next byte that many times */
							c = 257 - c;
							byte b = body[i++];
							for (int j = 0; j < c; ++j)
								decomp[dst++] = b;
						}
					}
				}
				catch { throw; }

				return decomp;
			}
			internal void ReadBMHD(System.IO.BinaryReader r, int size)
			{
				// The fields are read in BMHD order. Bytes after the compression flag stay unread,
				// and Load's seek skips them.
				Width = Read16(r);
				Height = Read16(r);
				r.BaseStream.Seek(4, System.IO.SeekOrigin.Current); // Skip top and left positions
				BitsPerPixel = r.ReadByte();
				MaskType = (Mask)r.ReadByte();
				IsCompressed = (r.ReadByte() == 0 ? false : true);
			}
			internal System.Drawing.Bitmap ReadBody(System.IO.BinaryReader br, int size)
			{
				// Each 3-byte triple j becomes an opaque 0xFFRRGGBB colour. A 48-byte CMAP fills
				// entries 0 to 15 and leaves lastMaxPalette at 15.
				lastMaxPalette = 0;

				if (colormap != null)
				{
					for (int j = 0; j * 3 + 3 <= colormap.Length; ++j)
					{
						uint r = colormap[j * 3 + 0];
						uint g = colormap[j * 3 + 1];
						uint b = colormap[j * 3 + 2];
						palette[j] = 0xFF000000 | (r << 16) | (g << 8) | (b);
						lastMaxPalette = j;
					}
				}
				System.Drawing.Bitmap bm = new System.Drawing.Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
				var _pal = bm.Palette;
				for (int j = 0; j < 256; ++j)
				{
					// Entries with no colormap data are still 0, so their alpha is 0 and they are
					// replaced with opaque black.
					_pal.Entries[j] = System.Drawing.Color.FromArgb((int)palette[j]);
					if (_pal.Entries[j].A == 0x00)
						_pal.Entries[j] = System.Drawing.Color.Black;
				}
				// The palette is assigned back because edits to the ColorPalette returned by
				// Bitmap.Palette do not reach the bitmap by themselves.
				bm.Palette = _pal;
				byte[] body = br.ReadBytes(size);
				ReadPixels2(br, body, bm);
				return bm;
			}
			public void ReadPixels2(System.IO.BinaryReader br, byte[] body, System.Drawing.Bitmap bm)
			{
				// Line length in bytes
				int planeLen = (Width + 15 >> 4) * 2;
				// A masked image carries one extra plane per row. Four planes at width 20 give 16
				// bytes per row, or 20 bytes with a mask.
				int len = IsChunky ? Width : planeLen * (BitsPerPixel + (MaskType == Mask.Masked ? 1 : 0));
				// must be an even number
				if (len % 2 != 0) ++len;

				byte[] raw = IsCompressed ? Decompress(br, len * Height, body) : body;
				// BitArray numbers bits least-significant first within each byte, while the loop
				// below treats increasing bit index as left-to-right pixel order.
				BitArray data = new BitArray(raw);
				Functions_ByteSerialization.ReverseBitOrder(data);

				BitArray[] planes = new BitArray[BitsPerPixel];
				// Holds one palette index per pixel, built up bit by bit from the planes.
				byte[] data2 = new byte[Width * Height];
				int b = 0;

				for (int y = 0; y < Height; y++)
				{
					if (IsChunky)
					{
						// Chunky rows are already one byte per pixel, so Width bytes are copied
						// out of each len-byte row.
						Array.Copy(raw, y * len, data2, y * Width, Width);
						continue;
					}
					for (int j = 0; j < BitsPerPixel; ++j)
					{
						// Plane j supplies bit j of each pixel. A pixel set in planes 0 and 2 gets
						// index 5. A mask plane follows the colour planes and is never read, since
						// j stops at BitsPerPixel-1.
						b = (y * len + j * planeLen) * 8;
						for (int x = 0; x < Width; ++x)
						{
							if (data[b])
								data2[x + y * Width] |= (byte)(1 << j);
							b = (b + 1);
						}
					}
				}
				var locked = bm.LockBits(new System.Drawing.Rectangle(0, 0, this.Width, this.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bm.PixelFormat);
				// Rows are copied one at a time because the locked Stride is padded to four bytes
				// and can exceed Width.
				for (int y = 0; y < Height; y++)
					Marshal.Copy(data2, y * Width, locked.Scan0 + y * locked.Stride, Width);
				bm.UnlockBits(locked);
			}
			private unsafe void ReadPixels(System.IO.BinaryReader br, byte[] body, System.Drawing.Bitmap bm)
			{
				// In this routine each row is treated as Width pixels packed at BitsPerPixel bits,
				// rounded up to whole bytes and then to an even count.
				int len = (Width + 7 >> 3) * BitsPerPixel; // Line length in bytes
				if (len % 2 != 0) ++len; // must be an even number
				byte[] d = IsCompressed ? Decompress(br, len * Height, body) : body;
				int j = 0;
				int s = 0;
				var locked = bm.LockBits(new System.Drawing.Rectangle(0, 0, this.Width, this.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bm.PixelFormat);

				try
				{

					byte* pScan0 = (byte*)locked.Scan0.ToPointer();

					for (int y = 0; y < Height; ++y)
					{
						j = 0;
						// A masked image doubles the row offset here.
						s = y * len * (MaskType == Mask.Masked ? 2 : 1);
						if (BitsPerPixel == 8)
						{
							Marshal.Copy(d, s, locked.Scan0 + y * locked.Stride, Width);
							continue;
						}
						for (int x = 0; x < Width; ++x)
						{
							int c = (short)(d[s + x / BitsPerPixel] << 8 | d[s + x / BitsPerPixel + 1]);
							c = c << j;
							c = c & 65535;
							c = c >> (16 - BitsPerPixel);
							j += BitsPerPixel;
							j %= 8;
							*(pScan0 + y * locked.Stride + x) = ((byte)(c));
						}
					}
				}
				catch { throw; }
				finally { bm.UnlockBits(locked); }
			}
		}
	}
}
