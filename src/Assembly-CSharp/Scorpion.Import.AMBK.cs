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
				return;
			}
			byte[] bytes = File.ReadAllBytes(path);
			
			int currentChecking = 20;
			CheckRange(bytes, currentChecking, 2);
			int SampleCount = bytes[currentChecking] << 8 | bytes[currentChecking + 1];
			currentChecking += 2;

			for(int i = 0; i < SampleCount; i++)
			{
				//Retrieve metadata
				CheckRange(bytes, currentChecking, 4);
				int currentMetaData = bytes[currentChecking] << 24 | bytes[currentChecking + 1] << 16 | bytes[currentChecking + 2] << 8 | bytes[currentChecking + 3];
				currentMetaData += 20;
				CheckRange(bytes, currentMetaData, 14);
				AMBK_Sample SBS = new AMBK_Sample() { Name = Encoding.UTF8.GetString(bytes, currentMetaData, 8).Trim().SymbolSafe() };
				currentMetaData += 8;

				SBS.Frequency = bytes[currentMetaData] << 8 | bytes[currentMetaData + 1];
				currentMetaData += 2;

				int numberofBytes = bytes[currentMetaData] << 24 | bytes[currentMetaData + 1] << 16 | bytes[currentMetaData + 2] << 8 | bytes[currentMetaData + 3];
				currentMetaData += 4;
				CheckRange(bytes, currentMetaData, numberofBytes);
				List<byte> SBS_Bytes = new List<byte>();

				for(int j = 0; j < numberofBytes; j++)
				{
					SBS_Bytes.Add(bytes[currentMetaData]);
					currentMetaData++;
				}

				while (SBS_Bytes.Count > 0 && SBS_Bytes[0] == 0)
				{
					SBS_Bytes.RemoveAt(0);
				}
				while (SBS_Bytes.Count > 0 && SBS_Bytes[SBS_Bytes.Count - 1] == 0)
				{
					SBS_Bytes.RemoveAt(SBS_Bytes.Count - 1);
				}

				for (int k = 0; k < 10; k++)
				{
					SBS_Bytes.Insert(0, 0);
					SBS_Bytes.Add(0);
				}

				if(SBS_Bytes.Count%2 == 1)
				{
					SBS_Bytes.Add(0);
				}

				SBS.Bytes = SBS_Bytes.ToArray();
				Samples.Add(SBS);
				currentChecking += 4;

				
				
			}
			

		}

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
				newSample.AddLong(sample.Bytes.Length+40);

				newSample.AddRange(Encoding.UTF8.GetBytes("8SVXVHDR"));
				newSample.AddLong(20);
				newSample.AddLong(sample.Bytes.Length);
				newSample.AddLong(0);
				newSample.AddLong(0);
				newSample.AddWord(sample.Frequency);
				newSample.AddByte(1);
				newSample.AddByte(0);
				newSample.AddLong(65536);

				newSample.AddRange(Encoding.UTF8.GetBytes("BODY"));
				newSample.AddLong(sample.Bytes.Length);
				newSample.AddRange(sample.Bytes);

				if(newSample.Count != sample.Bytes.Length + 48)
				{
					throw new SimpleException("Could not export 8SVX file");
				}

				File.WriteAllBytes(path + "\\snd_" + sample.Name + ".8svx", newSample.ToArray());

			}

		}
	}

}
