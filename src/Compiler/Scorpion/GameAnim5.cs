/*
 * Registers an ANIM5 animation file and turns it into a fixed-size project record. The constructor
 * assigns the next numeric ID, registers a VM constant, and reads the whole file to parse its BMHD
 * and CAMG chunks. ConvertToBytes then copies the frame delay, size and bitplane depth from those
 * headers. A blank Source leaves the record at its defaults.
 */
using CaldaZa;
using Assets.Scripts.Compiler;
using Assets.Scripts.VM;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Scorpion.Export {
    public class GameAnim5 {
        public string ID;
        public short NumericID;
        public ILBM_BMHDHeader Header = new ILBM_BMHDHeader();
        public ILBM_CAMGHeader CAMG = new ILBM_CAMGHeader();
        public string Source;
        public byte[] Bytes;
        public int FrameSkip;

        public GameAnim5() { }

        public GameAnim5(string id, int frameSkip, string source) {
            ID = id.TrimToLowerInvariant();
            FrameSkip = frameSkip;
            NumericID = (short)Compiler_Base.Instance_Amiga.Anim5s.Count();
            Compiler_Base.Instance_Amiga.Anim5s.Add(this);
            new VM_Constant(id, NumericID, "anim5");
            Source = source;
            Bytes = File.ReadAllBytes(source);
            int index, flags;
            index = Functions_Drawing.FindChunk("BMHD", Bytes, "Could not find BMHD on ANIM5 file " + ID, true, out flags);
            Header.FromByteArray(Bytes, index);
            index = Functions_Drawing.FindChunk("CAMG", Bytes, "Could not find CAMG on ANIM5 file " + ID, true, out flags);
            CAMG.FromByteArray(Bytes, index);
        }

        internal IEnumerable<byte> ConvertToBytes() {
            CaldaZa.Scorpion_Project_Anim5 data = new CaldaZa.Scorpion_Project_Anim5();
            if (!string.IsNullOrWhiteSpace(Source)) {
                data.FrameDelay = (CaldaZa.BlitzWord)FrameSkip;
                data.Interface.Height = Header.Height;
                data.Interface.Width = Header.Width;
                data.Interface.BPDepth = (CaldaZa.BlitzByte)Header.BP;
                // Set when bit 0x80 of the CAMG flags is on.
                data.Interface.IsEHB = (CaldaZa.BlitzByte)((CAMG.Flags.value & 128) == 128);
            }
            return data.GetBytes(CaldaZa.Scorpion_Project_Anim5.SizeOf);
        }
    }
}
