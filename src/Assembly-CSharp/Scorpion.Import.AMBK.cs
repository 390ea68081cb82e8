/*
 * Reads a bank of sound samples from a binary file and writes each sample back out as its own 8SVX
 * file. The constructor walks a big-endian offset table, reads each sample's name, rate and data,
 * and fills Samples in table order. Each sample's data has its zero bytes stripped from both ends,
 * then gets ten zero bytes added on each side and is rounded up to an even length. Export writes
 * whatever is in Samples, so it must run after construction. A missing file leaves Samples empty.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Assets.Scripts;
using System.Text;

namespace Scorpion.Import
{
	public class AMBK_Sample
	{
		internal string Name;
		internal int Frequency;
		internal byte[] Bytes;

		internal int PlayFrames
		{
			get
			{
				// Sample length scaled to 50 frames per second: 8000 bytes at 8000 Hz gives 50.
				// Integer division truncates, and a Frequency of zero throws
				// DivideByZeroException.
				return Bytes.Length*50/Frequency;
			}
		}
	}

	class AMBK_SampleBank
	{
		public List<AMBK_Sample> Samples = new List<AMBK_Sample>();

		public AMBK_SampleBank(string path)
		{
			if (!File.Exists(path))
			{
				// A missing file is not an error here: the bank just stays empty.
				return;
			}
			byte[] bytes = File.ReadAllBytes(path);
			
			int offsetTableOffset = 20;
			CheckRange(bytes, offsetTableOffset, 2);
			// The sample count is a big-endian 16-bit value at bytes 20–21. The 4-byte offset
			// entries follow from byte 22.
			int sampleCount = bytes[offsetTableOffset] << 8 | bytes[offsetTableOffset + 1];
			offsetTableOffset += 2;

			for(int i = 0; i < sampleCount; i++)
			{
				//Retrieve metadata
				CheckRange(bytes, offsetTableOffset, 4);
				int sampleOffset = bytes[offsetTableOffset] << 24 | bytes[offsetTableOffset + 1] << 16 | bytes[offsetTableOffset + 2] << 8 | bytes[offsetTableOffset + 3];
				// Stored offsets count from byte 20, so a stored 0x10 points to absolute byte 36.
				sampleOffset += 20;
				// 14 bytes cover the 8-byte name, the 2-byte frequency and the 4-byte data length
				// that follow.
				CheckRange(bytes, sampleOffset, 14);
				AMBK_Sample sample = new AMBK_Sample() { Name = Encoding.UTF8.GetString(bytes, sampleOffset, 8).Trim().SymbolSafe() };
				sampleOffset += 8;

				sample.Frequency = bytes[sampleOffset] << 8 | bytes[sampleOffset + 1];
				sampleOffset += 2;

				int numberofBytes = bytes[sampleOffset] << 24 | bytes[sampleOffset + 1] << 16 | bytes[sampleOffset + 2] << 8 | bytes[sampleOffset + 3];
				sampleOffset += 4;
				CheckRange(bytes, sampleOffset, numberofBytes);
				List<byte> sampleBytes = new List<byte>();

				for(int j = 0; j < numberofBytes; j++)
				{
					sampleBytes.Add(bytes[sampleOffset]);
					sampleOffset++;
				}

				// Strips zero bytes from the front, then from the back. A sample of all zeros ends
				// up empty.
				while (sampleBytes.Count > 0 && sampleBytes[0] == 0)
				{
					sampleBytes.RemoveAt(0);
				}
				while (sampleBytes.Count > 0 && sampleBytes[sampleBytes.Count - 1] == 0)
				{
					sampleBytes.RemoveAt(sampleBytes.Count - 1);
				}

				// Each pass adds one zero at each end. Five trimmed bytes become 25, and the
				// odd-length step below makes that 26.
				for (int k = 0; k < 10; k++)
				{
					sampleBytes.Insert(0, 0);
					sampleBytes.Add(0);
				}

				if(sampleBytes.Count%2 == 1)
				{
					sampleBytes.Add(0);
				}

				sample.Bytes = sampleBytes.ToArray();
				Samples.Add(sample);
				// Only the table cursor advances here. sampleOffset is recomputed from the next
				// entry.
				offsetTableOffset += 4;

				
				
			}
			

		}

		/// <summary>
		/// The parameters are long, so offset + count cannot overflow int before it is compared
		/// with the length.
		/// </summary>
		private static void CheckRange(byte[] bytes, long offset, long count)
		{
			if (offset < 0 || count < 0 || offset + count > bytes.Length)
			{
				throw new SimpleException("Could not read sample bank");
			}
		}

		internal void Export(string path)
		{
			foreach(AMBK_Sample sample in Samples)
			{
				List<byte> newSample = new List<byte>();

				newSample.AddRange(Encoding.UTF8.GetBytes("FORM"));
				// The FORM size excludes the 8-byte FORM header: "8SVX" (4) + VHDR header (8) +
				// VHDR body (20) + BODY header (8) = 40, plus the sample bytes.
				newSample.AddLong(sample.Bytes.Length+40);

				newSample.AddRange(Encoding.UTF8.GetBytes("8SVXVHDR"));
				newSample.AddLong(20);
				// VHDR fields: one-shot length (the whole sample), then zero repeat length and
				// zero samples per cycle.
				newSample.AddLong(sample.Bytes.Length);
				newSample.AddLong(0);
				newSample.AddLong(0);
				newSample.AddWord(sample.Frequency);
				// One octave, no compression, and volume 65536, which is 1.0 in the 16.16
				// fixed-point form 8SVX uses.
				newSample.AddByte(1);
				newSample.AddByte(0);
				newSample.AddLong(65536);

				newSample.AddRange(Encoding.UTF8.GetBytes("BODY"));
				newSample.AddLong(sample.Bytes.Length);
				newSample.AddRange(sample.Bytes);

				// The file must total 8 + 40 + length bytes. This throws if the helper writers'
				// field widths do not produce that layout.
				if(newSample.Count != sample.Bytes.Length + 48)
				{
					throw new SimpleException("Could not export 8SVX file");
				}

				// Files are named from the sample name, so two samples with the same name
				// overwrite each other.
				File.WriteAllBytes(path + "\\snd_" + sample.Name + ".8svx", newSample.ToArray());

			}

		}
	}

}
