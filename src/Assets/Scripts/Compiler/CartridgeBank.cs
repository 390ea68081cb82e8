/*
 * Packs byte blocks into one cartridge image laid out as a 4-byte payload offset, a table of
 * fixed-size bank entries, the aligned bank payloads, and finally the version string. AddBank
 * makes each bank even-length, rejects a repeated header/id pair and builds a CartridgeBank, whose
 * constructor crunches the bytes at once (Implode in-process, or ZX0 through an external process
 * and temp files). GetBytes places banks in an order from GetBestBankToAdd that fills alignment
 * gaps, and writes each bank's offsets back onto it. Offsets therefore hold only after GetBytes
 * has run. Save writes the image built with both offsets at zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Compiler
{
    public class Cartridge
    {
        public List<CartridgeBank> Banks = new List<CartridgeBank>();

        public int TotalHeaderSize;

        public Cartridge()
        {
        }

        /// <summary>
        /// An alignment of -1 means the compiler's default. Empty input returns a bank that is
        /// never added to Banks. Odd-length input gains one zero byte, so 5 bytes become 6, which
        /// keeps every source length even.
        /// </summary>
        public CartridgeBank AddBank(string header, int id, byte[] bytes, Scorpion.Entities.CrunchMode crunchMode, string context, int alignment = -1)
        {
            if (alignment == -1)
            {
                alignment = Compiler_Base.Instance.Alignment;
            }

            //Clean Data
            if (bytes.Length == 0)
            {
                return new CartridgeBank();
            }

            if ((bytes.Length & 1) == 1)
            {
                Array.Resize(ref bytes, bytes.Length + 1);
            }

            // The pair must be unique: the same id under a different header is allowed.
            if (Banks.Any(p => p.Id == id && p.Header == header))
            {
                throw new SimpleException("Cartridge file error");
            }

            var bank = new CartridgeBank(header, id, bytes, crunchMode, context, alignment);
            Banks.Add(bank);
            return bank;
        }

        internal void Save()
        {
            try
            {
                System.IO.File.WriteAllBytes(SaveData.ProjectOutputPath + "cartridge.se", GetBytes().ToArray());
            }
            catch (Exception)
            {
                throw new SimpleException("Unable to save or overwrite cartridge file - do you have WinUAE open?");
            }
        }

        /// <summary>
        /// Returns a finished byte array
        /// </summary>
        /// <param name="cartridgeBase">Where this cartridge will be located in memory</param>
        /// <param name="virtualOffset">Where this cartridge will be located on disk (for WinUAE)</param>
        /// <returns></returns>
        internal List<byte> GetBytes(int cartridgeBase = 0, int virtualOffset = 0)
        {
            //The return bytes
            var returnBytes = new List<byte>();

            //The bytes that go into the payload
            var data = new List<byte>();

            var banksToAdd = new List<CartridgeBank>(Banks);

            var headerBytes = new List<byte>();
            // This value is where the payload starts, counted from the start of the image. For
            // example, 3 banks give 3 * SizeOf + 4, which is also what TotalHeaderSize ends up as.
            var eofOffset = Banks.Count * CaldaZa.Scorpion_CartridgeBank.SizeOf + 4; //Leave 4 bytes at the start to write out the header size

            //Write out the header size
            Functions_ByteSerialization.AddLong(headerBytes, eofOffset);
            returnBytes.InsertRange(0, headerBytes);

            Compiler_Base.Instance.Log.AppendLine("");
            Compiler_Base.Instance.Log.AppendLine("=== Data Sizes ===");
            Compiler_Base.Instance.Log.AppendLine("    Size | Crunch | Detail");


            // Each pass picks a bank for the current absolute position, so table entries follow
            // placement order, not the order of Banks.
            while (banksToAdd.Count > 0)
            {
                var bank = GetBestBankToAdd(banksToAdd, cartridgeBase + eofOffset + data.Count);
                banksToAdd.Remove(bank);

                if (bank.Header.Length != 2)
                {
                    throw new Exception("Invalid Bank Header " + bank.Header);
                }

                var entry = new CaldaZa.Scorpion_CartridgeBank();
                var headerChars = System.Text.Encoding.ASCII.GetBytes(bank.Header);
                // The two ASCII header characters are packed big-endian, so "AB" gives 0x41 << 8 |
                // 0x42 = 0x4142.
                entry.BankType = (headerChars[0] << 8) | headerChars[1];
                entry.BankId = bank.Id;
                entry.CrunchType = (int)bank.CrunchMode;

                //Each bank is aligned
                while ((cartridgeBase + eofOffset + data.Count) % bank.Alignment != 0)
                {
                    Functions_ByteSerialization.AddByte(data, 0);
                }

                // RealOffset is the memory address. VirtualOffset shifts it by virtualOffset, and
                // only the virtual value goes into the table.
                bank.RealOffset = cartridgeBase + eofOffset + data.Count;
                bank.VirtualOffset = bank.RealOffset + virtualOffset;

                entry.OffsetInDisk = bank.VirtualOffset;
                // The size on disk is the crunched length when crunching succeeded. The size in
                // memory is always the source length.
                entry.SizeOnDisk = bank.OutBytes.Length;
                entry.SizeInMemory = bank.SourceBytes.Length;

                returnBytes.AddRange(Functions.GetBytes(entry, CaldaZa.Scorpion_CartridgeBank.SizeOf));
                data.AddRange(bank.OutBytes);
            }

            //Sort banks by size descending and output bank info to log
            foreach (var bank in Banks.OrderByDescending(p => p.OutBytes.Length))
            {
                var Size = bank.OutBytes.Length.ToString().PadLeft(8);
                var crunchPct = "";
                if (bank.OutBytes.Length < bank.SourceBytes.Length)
                {
                    // Integer percentage saved: 300 output bytes from a 1000-byte source gives 100
                    // - 30 = 70%.
                    crunchPct = "(" + (100 - ((bank.OutBytes.Length * 100) / bank.SourceBytes.Length)).ToString() + "%)";
                }

                Compiler_Base.Instance.Log.AppendLine(Size.PadLeft(8) + " | " + crunchPct.PadLeft(6) + " | " + bank.Context);
            }

            // At this point returnBytes holds only the 4-byte offset and the table entries.
            TotalHeaderSize = returnBytes.Count;

            returnBytes.AddRange(data);

            //Write out version number
            returnBytes.AddRange(System.Text.Encoding.UTF8.GetBytes(Singleton<Manager>.Instance.Version));

            return returnBytes;
        }

        /// <summary>
        /// First picks the bank whose next aligned position lies furthest ahead, with ties kept by
        /// the earlier bank. With offset 10, alignment 4 rounds to 12 and alignment 16 rounds to
        /// 16, so the 16-aligned bank wins. Then it returns the first other bank, in list order,
        /// that would end strictly before that position. A 4-byte bank with alignment 2 at 10 ends
        /// at 14, which is below 16, so it goes first and fills the gap.
        /// </summary>
        private CartridgeBank GetBestBankToAdd(List<CartridgeBank> banksToAdd, int offset)
        {
            var retVal = banksToAdd.First();
            var bestAlignment = int.MinValue;
            //First find the highest alignment
            foreach (var p in banksToAdd)
            {
                // Rounds offset up to a multiple of the alignment: (10 + 3) / 4 * 4 = 12.
                var nextAlignmentLocation = ((offset + (p.Alignment - 1)) / p.Alignment) * p.Alignment;
                if (nextAlignmentLocation > bestAlignment)
                {
                    retVal = p;
                    bestAlignment = nextAlignmentLocation;
                }
            }

            //Then seek the smallest bank that can fit in the same hole
            foreach (var p in banksToAdd)
            {
                if (p == retVal)
                {
                    continue;
                }

                var nextAlignmentLocation = ((offset + (p.Alignment - 1)) / p.Alignment) * p.Alignment;
                // The comparison is strict, so a bank ending exactly on the target position is not
                // chosen.
                if (nextAlignmentLocation + p.OutBytes.Length < bestAlignment)
                {
                    return p;
                }
            }

            return retVal;
        }
    }

    public class CartridgeBank
    {
        public string Header;
        public Scorpion.Entities.CrunchMode CrunchMode;
        public string Context;
        public int Alignment;

        internal int Id;
        internal int VirtualOffset;
        internal int RealOffset; 

        /// <summary>
        /// A bank whose crunch did not shrink its data has been switched to NoCrunch in the
        /// constructor, so it yields its source bytes here.
        /// </summary>
        public byte[] OutBytes
        {
            get
            {
                return CrunchMode == Scorpion.Entities.CrunchMode.NoCrunch ? SourceBytes : CrunchedBytes;
            }
        }

        /// <summary>
        /// A single Process is created lazily and restarted for every ZX0 bank. Its relative
        /// in.dat/out.dat arguments resolve in the temp cache directory, the same files the
        /// constructor writes and reads.
        /// </summary>
        public static Process ZX0Process
        {
            get
            {
                if (_zx0Process == null)
                {
                    _zx0Process = new System.Diagnostics.Process();
                    _zx0Process.StartInfo.FileName = Application.streamingAssetsPath + "/Plugins/salvador.exe";
                    _zx0Process.StartInfo.WorkingDirectory = Application.temporaryCachePath;
                    _zx0Process.StartInfo.Arguments = "-n 2 -stats in.dat out.dat";
                    _zx0Process.StartInfo.RedirectStandardOutput = true;
                    _zx0Process.StartInfo.RedirectStandardError = true;
                    _zx0Process.StartInfo.UseShellExecute = false;
                    _zx0Process.StartInfo.CreateNoWindow = true;
                }

                return _zx0Process;
            }
        }
        private static Process _zx0Process;


        public byte[] SourceBytes = new byte[] { };
        public byte[] CrunchedBytes = new byte[] { };

        public CartridgeBank()
        {
        }

        /// <summary>
        /// Crunching happens eagerly here, so building a bank can be slow and can throw.
        /// </summary>
        public CartridgeBank(string Header, int Id, byte[] Bytes, Scorpion.Entities.CrunchMode crunchMode, string context, int alignment)
        {
            this.Header = Header;
            this.Id = Id;
            SourceBytes = Bytes;
            CrunchMode = crunchMode;
            Context = context;
            Alignment = alignment;

            switch (crunchMode)
            {
                case Scorpion.Entities.CrunchMode.Implode:
                    CrunchedBytes = Imploder.Implode(Bytes);
                    break;
                case Scorpion.Entities.CrunchMode.ZX0:
                    var inFile = Application.temporaryCachePath + "/in.dat";
                    var outFile = Application.temporaryCachePath + "/out.dat";
                    System.IO.File.WriteAllBytes(inFile, Bytes);
                    ZX0Process.Start();
                    // Standard output is read to the end before WaitForExit. The last
                    // space-separated token is parsed as an integer, and int.Parse throws if that
                    // token is not numeric.
                    var result = ZX0Process.StandardOutput.ReadToEnd().Trim().Split(' ');
                    ZX0Process.WaitForExit();
                    var delta = (int.Parse(result.Last()));
                    if (delta > 16)
                    {
                        throw new SimpleException("ZX0 error - Delta too large. Please contact Veltedex");
                    }
                    CrunchedBytes = System.IO.File.ReadAllBytes(outFile);

                    break;
            }

            // A crunch result that is padded and still not smaller than the source falls back to
            // the source. For example, a 100-byte source crunched to 101 bytes is padded to 102,
            // which is at least 100, so the mode becomes NoCrunch.
            if (CrunchMode != Scorpion.Entities.CrunchMode.NoCrunch)
            {
                //If it is still oddly lengthed, pad it with one byte
                if ((CrunchedBytes.Length & 1) == 1)
                {
                    MonoBehaviour.print("Warning: odd number of bytes in crunched cartridge bank " + Header + ":" + Id);
                    Array.Resize(ref CrunchedBytes, CrunchedBytes.Length + 1);
                }

                if (CrunchedBytes.Length >= Bytes.Length)
                {
                    CrunchMode = Scorpion.Entities.CrunchMode.NoCrunch;
                }
            }
        }
    }
}
