// Stand-in for xgmtool (SGDK): converts VGM/VGZ music or XGM music into XGM, or into XGC (compiled XGM), the format the
// Mega Drive compiler bundles. Usage as the editor calls it: xgmtool <input.vgm|input.xgm> <output.xgc|output.xgm>
// XGM (little-endian): "XGM ", 63 sample entries (address / 256, size / 256; unused: FFFF 0001), u16 sample data size / 256,
// u8 version 1, u8 flags (bit 0: PAL), the sample data, u32 music data size, the music data: per frame its commands
// ($1X PSG: X+1 bytes; $2X / $3X YM2612 port 0 / 1: X+1 register and value pairs; $4X key on/off ($28): X+1 values;
// $5X id: PCM play on channel X & 3), ended by $00 (wait one frame); at the end $7E and the 24-bit offset of the loop, or $7F.
// XGC is the same without the "XGM " tag, each frame led by its size in bytes instead of ended by $00.
// From a VGM: YM2612 and PSG writes and waits, grouped in frames of 1/60 s (1/50 s when the VGM rate is 50), and its loop.
// DAC streams (VGM data blocks) are not turned into XGM samples.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Reads a VGM file (gunzipped first when it starts with the gzip magic) or an XGM file into
/// per-frame command lists and a loop frame, then writes them as XGM, or as XGC for any output name
/// not ending in .xgm. FromVgm cuts frames on summed wait samples and starts a new command after 16
/// items. FromXgm maps the loop byte offset back to a frame index, and Write turns that index back
/// into an offset.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: xgmtool <input.vgm|input.xgm> <output.xgc|output.xgm>");
            return 1;
        }
        try
        {
            var input = File.ReadAllBytes(args[0]);
            if (input.Length > 2 && input[0] == 0x1f && input[1] == 0x8b)
            {
                using (var gz = new GZipStream(new MemoryStream(input), CompressionMode.Decompress))
                using (var ms = new MemoryStream())
                {
                    gz.CopyTo(ms);
                    input = ms.ToArray();
                }
            }

            var music = Tag(input) == "Vgm " ? Music.FromVgm(input) : Tag(input) == "XGM " ? Music.FromXgm(input) : null;
            if (music == null) throw new FormatException(args[0] + ": neither a VGM nor an XGM file");

            bool xgc = !args[1].EndsWith(".xgm", StringComparison.OrdinalIgnoreCase);
            File.WriteAllBytes(args[1], music.Write(xgc));
            Console.WriteLine($"{args[0]} -> {args[1]}: {music.Frames.Count} frames" + (music.LoopFrame >= 0 ? ", loop at frame " + music.LoopFrame : ""));
            return 0;
        }
        catch (Exception e) when (e is FormatException || e is IOException || e is ArgumentOutOfRangeException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static string Tag(byte[] b) => b.Length >= 4 ? Encoding.ASCII.GetString(b, 0, 4) : "";

    class Music
    {
        public readonly List<List<byte>> Frames = new List<List<byte>>();
        public int LoopFrame = -1;
        public bool Pal;
        public byte[] SampleTable = new byte[252];
        public byte[] SampleData = new byte[0];

        Music()
        {
            for (int i = 0; i < 63; i++)
            {
                SampleTable[i * 4] = SampleTable[i * 4 + 1] = 0xff;
                SampleTable[i * 4 + 2] = 0x01;
            }
        }

        public static Music FromVgm(byte[] vgm)
        {
            var music = new Music();
            uint version = BitConverter.ToUInt32(vgm, 0x08);
            int loop = BitConverter.ToInt32(vgm, 0x1c);
            int loopOffset = loop != 0 ? loop + 0x1c : -1;
            music.Pal = version >= 0x101 && BitConverter.ToInt32(vgm, 0x24) == 50;
            int dataOffset = version >= 0x150 && BitConverter.ToInt32(vgm, 0x34) != 0 ? BitConverter.ToInt32(vgm, 0x34) + 0x34 : 0x40;
            int samplesPerFrame = music.Pal ? 882 : 735;

            var frame = new List<byte>();
            var group = new List<byte>();
            int groupKind = -1;
            long time = 0, frameEnd = samplesPerFrame;

            void Flush()
            {
                if (groupKind < 0) return;
                int count = groupKind == 0x20 || groupKind == 0x30 ? group.Count / 2 : group.Count;
                frame.Add((byte)(groupKind | (count - 1)));
                frame.AddRange(group);
                group.Clear();
                groupKind = -1;
            }
            void Write(int kind, params byte[] data)
            {
                int perItem = kind == 0x20 || kind == 0x30 ? 2 : 1;
                if (groupKind != kind || group.Count / perItem == 16) Flush();
                groupKind = kind;
                group.AddRange(data);
            }
            void Wait(int samples)
            {
                time += samples;
                while (time >= frameEnd)
                {
                    Flush();
                    music.Frames.Add(frame);
                    frame = new List<byte>();
                    frameEnd += samplesPerFrame;
                }
            }

            int pos = dataOffset;
            while (pos < vgm.Length)
            {
                if (pos == loopOffset)
                {
                    // the loop starts with the next frame
                    if (frame.Count > 0 || groupKind >= 0) Wait((int)(frameEnd - time));
                    music.LoopFrame = music.Frames.Count;
                }
                int cmd = vgm[pos];
                if (cmd == 0x66) break;
                switch (cmd)
                {
                    case 0x50: Write(0x10, vgm[pos + 1]); pos += 2; break;
                    case 0x52:
                        if (vgm[pos + 1] == 0x28) Write(0x40, vgm[pos + 2]);
                        else if (vgm[pos + 1] != 0x2a) Write(0x20, vgm[pos + 1], vgm[pos + 2]);
                        pos += 3;
                        break;
                    case 0x53: Write(0x30, vgm[pos + 1], vgm[pos + 2]); pos += 3; break;
                    case 0x61: Wait(BitConverter.ToUInt16(vgm, pos + 1)); pos += 3; break;
                    case 0x62: Wait(735); pos += 1; break;
                    case 0x63: Wait(882); pos += 1; break;
                    case 0x67: pos += 7 + BitConverter.ToInt32(vgm, pos + 3); break;
                    case 0xe0: pos += 5; break;
                    default:
                        if (cmd >= 0x70 && cmd <= 0x7f) { Wait((cmd & 0x0f) + 1); pos += 1; }
                        else if (cmd >= 0x80 && cmd <= 0x8f) { Wait(cmd & 0x0f); pos += 1; }
                        else if (cmd >= 0x30 && cmd <= 0x3f) pos += 2;
                        else if ((cmd >= 0x40 && cmd <= 0x4f) || (cmd >= 0x51 && cmd <= 0x5f) || (cmd >= 0xa0 && cmd <= 0xbf)) pos += 3;
                        else if (cmd >= 0xc0 && cmd <= 0xdf) pos += 4;
                        else if (cmd >= 0xe1) pos += 5;
                        else throw new FormatException($"unknown VGM command {cmd:X2} at {pos:X}");
                        break;
                }
            }
            Flush();
            if (frame.Count > 0) music.Frames.Add(frame);
            if (music.LoopFrame >= music.Frames.Count) music.LoopFrame = -1;
            return music;
        }

        public static Music FromXgm(byte[] xgm)
        {
            var music = new Music();
            Array.Copy(xgm, 4, music.SampleTable, 0, 252);
            int sampleSize = BitConverter.ToUInt16(xgm, 0x100) * 256;
            music.Pal = (xgm[0x103] & 1) != 0;
            music.SampleData = new byte[sampleSize];
            Array.Copy(xgm, 0x104, music.SampleData, 0, sampleSize);
            int start = 0x108 + sampleSize;
            int end = start + BitConverter.ToInt32(xgm, 0x104 + sampleSize);

            var frameStarts = new Dictionary<int, int>();
            var frame = new List<byte>();
            int loopTarget = -1;
            for (int pos = start; pos < end;)
            {
                if (frame.Count == 0) frameStarts[pos - start] = music.Frames.Count;
                int cmd = xgm[pos];
                int size;
                switch (cmd >> 4)
                {
                    case 0x0: size = 1; break;
                    case 0x1: case 0x4: size = 1 + (cmd & 0x0f) + 1; break;
                    case 0x2: case 0x3: size = 1 + ((cmd & 0x0f) + 1) * 2; break;
                    case 0x5: size = 2; break;
                    case 0x7: size = cmd == 0x7e ? 4 : 1; break;
                    default: throw new FormatException($"unknown XGM command {cmd:X2} at {pos:X}");
                }
                if (cmd == 0x7e) loopTarget = xgm[pos + 1] | xgm[pos + 2] << 8 | xgm[pos + 3] << 16;
                if (cmd == 0x7e || cmd == 0x7f) break;
                if (cmd == 0x00)
                {
                    music.Frames.Add(frame);
                    frame = new List<byte>();
                }
                else
                {
                    for (int i = 0; i < size; i++) frame.Add(xgm[pos + i]);
                }
                pos += size;
            }
            if (frame.Count > 0) music.Frames.Add(frame);
            if (loopTarget >= 0 && frameStarts.TryGetValue(loopTarget, out var loopFrame)) music.LoopFrame = loopFrame;
            return music;
        }

        public byte[] Write(bool xgc)
        {
            var data = new List<byte>();
            var frameOffsets = new List<int>();
            foreach (var frame in Frames)
            {
                frameOffsets.Add(data.Count);
                if (xgc)
                {
                    if (frame.Count > 255) throw new FormatException("frame too large for XGC");
                    data.Add((byte)frame.Count);
                    data.AddRange(frame);
                }
                else
                {
                    data.AddRange(frame);
                    data.Add(0x00);
                }
            }
            if (LoopFrame >= 0)
            {
                int offset = frameOffsets[LoopFrame];
                var loopCommand = new byte[] { 0x7e, (byte)offset, (byte)(offset >> 8), (byte)(offset >> 16) };
                if (xgc) data.Add((byte)loopCommand.Length);
                data.AddRange(loopCommand);
            }
            else
            {
                if (xgc) data.Add(1);
                data.Add(0x7f);
            }

            var output = new List<byte>();
            if (!xgc) output.AddRange(Encoding.ASCII.GetBytes("XGM "));
            output.AddRange(SampleTable);
            output.Add((byte)(SampleData.Length / 256));
            output.Add((byte)(SampleData.Length / 256 >> 8));
            output.Add(1);
            output.Add((byte)(Pal ? 1 : 0));
            output.AddRange(SampleData);
            output.AddRange(BitConverter.GetBytes(data.Count));
            output.AddRange(data);
            return output.ToArray();
        }
    }
}
