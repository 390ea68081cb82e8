// Stand-in for mdslink, the linker of ctrmml that compiles MML files for the MDSDRV sound driver of the Mega Drive.
// Usage as the compiler calls it: mdslink -o <sequence file> <pcm file> <file.mml>...
// Each MML file becomes one sequence (its number is its place on the command line). Written big-endian, as the 68000 reads it:
// - sequence file: u16 sequence count, u32 offset of each sequence; a sequence: u8 track count, then per track u8 channel
//   (A=0 ... J=9) and u16 offset of its data from the sequence start; then u8 instrument count, per instrument u8 number,
//   u8 type (0 fm, 1 psg, 2 pcm), u8 value count and the values (a pcm instrument: its sample number);
//   then the track data: 0x00-0x5F note (octave * 12 + semitone) and 0x60 rest, 0x61 tie, each followed by its length in
//   ticks (a whole note is 96); 0xE0 instrument, 0xE1 volume, 0xE2 tempo, 0xE3 gate, 0xE4 pan, each followed by its value;
//   0xFE u16 jump to the loop point (offset in the track data), 0xFF end.
// - pcm file: u16 sample count, per sample u32 offset and u32 length; then the samples, 8-bit signed at 17500 Hz.
// MML read: '#' lines (meta), '@n fm|psg|pcm values' instruments ('pcm "file.wav"'), track lines starting with channel
// letters; commands c d e f g a b (+ # -, length, dots), r, ^, o, <, >, l, t, v, @, q, p, L (loop point), [ ... / ... ]n.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

static class Program
{
    const int WholeNote = 96;
    const int PcmRate = 17500;

    static readonly List<byte[]> Samples = new List<byte[]>();

    static int Main(string[] args)
    {
        if (args.Length < 4 || args[0] != "-o")
        {
            Console.Error.WriteLine("usage: mdslink -o <sequence file> <pcm file> <file.mml>...");
            return 1;
        }
        try
        {
            var sequences = new List<byte[]>();
            foreach (var mml in args.Skip(3))
            {
                sequences.Add(CompileFile(mml));
                Console.WriteLine("compiled " + mml);
            }

            var seq = new List<byte>();
            Word(seq, sequences.Count);
            var offset = 2 + 4 * sequences.Count;
            foreach (var s in sequences)
            {
                Long(seq, offset);
                offset += s.Length;
            }
            foreach (var s in sequences) seq.AddRange(s);

            var pcm = new List<byte>();
            Word(pcm, Samples.Count);
            offset = 2 + 8 * Samples.Count;
            foreach (var s in Samples)
            {
                Long(pcm, offset);
                Long(pcm, s.Length);
                offset += s.Length;
            }
            foreach (var s in Samples) pcm.AddRange(s);

            File.WriteAllBytes(args[1], seq.ToArray());
            File.WriteAllBytes(args[2], pcm.ToArray());
            return 0;
        }
        catch (Exception e) when (e is FormatException || e is IOException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static byte[] CompileFile(string path)
    {
        var tracks = new SortedDictionary<int, StringBuilder>();
        var instruments = new List<byte>();
        int instrumentCount = 0;
        int lineNumber = 0;
        foreach (var rawLine in File.ReadAllLines(path))
        {
            lineNumber++;
            var line = rawLine.Split(';')[0].Trim();
            if (line.Length == 0 || line[0] == '#') continue;
            if (line[0] == '@')
            {
                var m = Regex.Match(line, @"^@(\d+)\s+(fm|psg|pcm)\s*(.*)$", RegexOptions.IgnoreCase);
                if (!m.Success) throw new FormatException($"{path}:{lineNumber}: bad instrument definition");
                var type = m.Groups[2].Value.ToLowerInvariant();
                var values = new List<byte>();
                if (type == "pcm")
                {
                    var file = m.Groups[3].Value.Trim().Trim('"');
                    Samples.Add(ReadWave(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), file)));
                    values.Add((byte)(Samples.Count - 1));
                }
                else
                {
                    foreach (Match v in Regex.Matches(m.Groups[3].Value, @"-?\d+")) values.Add((byte)int.Parse(v.Value));
                }
                instruments.Add((byte)int.Parse(m.Groups[1].Value));
                instruments.Add((byte)(type == "fm" ? 0 : type == "psg" ? 1 : 2));
                instruments.Add((byte)values.Count);
                instruments.AddRange(values);
                instrumentCount++;
                continue;
            }
            var channels = Regex.Match(line, @"^([A-J]+)\s+(.*)$");
            if (!channels.Success) throw new FormatException($"{path}:{lineNumber}: unknown line");
            foreach (var c in channels.Groups[1].Value)
            {
                if (!tracks.ContainsKey(c - 'A')) tracks[c - 'A'] = new StringBuilder();
                tracks[c - 'A'].Append(' ').Append(channels.Groups[2].Value);
            }
        }

        var data = new List<byte>();
        var offsets = new List<int>();
        foreach (var track in tracks.Values)
        {
            offsets.Add(data.Count);
            data.AddRange(CompileTrack(track.ToString(), path));
        }

        var result = new List<byte> { (byte)tracks.Count };
        int headerSize = 1 + tracks.Count * 3 + 1 + instruments.Count;
        int i = 0;
        foreach (var channel in tracks.Keys)
        {
            result.Add((byte)channel);
            Word(result, headerSize + offsets[i++]);
        }
        result.Add((byte)instrumentCount);
        result.AddRange(instruments);
        result.AddRange(data);
        return result.ToArray();
    }

    static List<byte> CompileTrack(string text, string path)
    {
        var output = new List<byte>();
        int octave = 4, length = WholeNote / 4, loopPoint = -1;
        int pos = 0;

        // [ ... / ... ]n is unrolled: the text is expanded before compiling
        text = Expand(text, path);

        while (pos < text.Length)
        {
            char c = text[pos++];
            if (char.IsWhiteSpace(c)) continue;
            if (c == 'L')
            {
                loopPoint = output.Count;
                continue;
            }
            c = char.ToLowerInvariant(c);
            switch (c)
            {
                case 'c': case 'd': case 'e': case 'f': case 'g': case 'a': case 'b':
                    int note = "c d ef g a b".IndexOf(c) + octave * 12;
                    while (pos < text.Length && (text[pos] == '+' || text[pos] == '#' || text[pos] == '-'))
                        note += text[pos++] == '-' ? -1 : 1;
                    if (note < 0 || note > 0x5f) throw new FormatException($"{path}: note out of range");
                    Event(output, (byte)note, ReadLength(text, ref pos, length));
                    break;
                case 'r':
                    Event(output, 0x60, ReadLength(text, ref pos, length));
                    break;
                case '^':
                    Event(output, 0x61, ReadLength(text, ref pos, length));
                    break;
                case 'o': octave = ReadNumber(text, ref pos, path); break;
                case '>': octave++; break;
                case '<': octave--; break;
                case 'l': length = ReadLength(text, ref pos, -1); break;
                case '@': output.Add(0xE0); output.Add((byte)ReadNumber(text, ref pos, path)); break;
                case 'v': output.Add(0xE1); output.Add((byte)ReadNumber(text, ref pos, path)); break;
                case 't': output.Add(0xE2); output.Add((byte)ReadNumber(text, ref pos, path)); break;
                case 'q': output.Add(0xE3); output.Add((byte)ReadNumber(text, ref pos, path)); break;
                case 'p': output.Add(0xE4); output.Add((byte)ReadNumber(text, ref pos, path)); break;
                default:
                    throw new FormatException($"{path}: unknown command '{text[pos - 1]}'");
            }
        }
        if (loopPoint >= 0)
        {
            output.Add(0xFE);
            Word(output, loopPoint);
        }
        else
        {
            output.Add(0xFF);
        }
        return output;
    }

    static string Expand(string text, string path)
    {
        var m = Regex.Match(text, @"\[([^\[\]]*)\](\d*)");
        while (m.Success)
        {
            var body = m.Groups[1].Value.Split('/');
            int count = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 2;
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.Append(body[0]);
                if (i < count - 1 && body.Length > 1) sb.Append(body[1]);
            }
            text = text.Substring(0, m.Index) + sb + text.Substring(m.Index + m.Length);
            m = Regex.Match(text, @"\[([^\[\]]*)\](\d*)");
        }
        if (text.IndexOf('[') >= 0 || text.IndexOf(']') >= 0) throw new FormatException($"{path}: unbalanced [ ]");
        return text;
    }

    static void Event(List<byte> output, byte code, int ticks)
    {
        output.Add(code);
        output.Add((byte)Math.Min(ticks, 255));
        for (ticks -= 255; ticks > 0; ticks -= 255)
        {
            output.Add(0x61);
            output.Add((byte)Math.Min(ticks, 255));
        }
    }

    static int ReadLength(string text, ref int pos, int defaultLength)
    {
        int start = pos;
        while (pos < text.Length && char.IsDigit(text[pos])) pos++;
        int ticks = pos > start ? WholeNote / Math.Max(1, int.Parse(text.Substring(start, pos - start))) : defaultLength;
        if (ticks <= 0) throw new FormatException("missing length");
        for (int half = ticks / 2; pos < text.Length && text[pos] == '.'; half /= 2, pos++) ticks += half;
        return ticks;
    }

    static int ReadNumber(string text, ref int pos, string path)
    {
        int start = pos;
        if (pos < text.Length && text[pos] == '-') pos++;
        while (pos < text.Length && char.IsDigit(text[pos])) pos++;
        if (pos == start) throw new FormatException($"{path}: number expected");
        return int.Parse(text.Substring(start, pos - start));
    }

    /// <summary>A PCM WAV file (8 or 16-bit, mono or stereo) as 8-bit signed samples at the driver's rate.</summary>
    static byte[] ReadWave(string path)
    {
        var bytes = File.ReadAllBytes(path);
        if (Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            throw new FormatException(path + ": not a WAV file");
        int channels = 1, rate = 0, bits = 8, pos = 12;
        while (pos + 8 <= bytes.Length)
        {
            var id = Encoding.ASCII.GetString(bytes, pos, 4);
            int size = BitConverter.ToInt32(bytes, pos + 4);
            if (id == "fmt ")
            {
                channels = BitConverter.ToInt16(bytes, pos + 10);
                rate = BitConverter.ToInt32(bytes, pos + 12);
                bits = BitConverter.ToInt16(bytes, pos + 22);
            }
            else if (id == "data")
            {
                int frameSize = channels * bits / 8;
                int frames = Math.Min(size, bytes.Length - pos - 8) / frameSize;
                var source = new float[frames];
                for (int f = 0; f < frames; f++)
                {
                    float sum = 0;
                    for (int ch = 0; ch < channels; ch++)
                    {
                        int at = pos + 8 + f * frameSize + ch * bits / 8;
                        sum += bits == 8 ? (bytes[at] - 128) / 128f : BitConverter.ToInt16(bytes, at) / 32768f;
                    }
                    source[f] = sum / channels;
                }
                int count = (int)((long)frames * PcmRate / rate);
                var result = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    double at = (double)i * rate / PcmRate;
                    int a = (int)at;
                    float s = a + 1 < frames ? (float)(source[a] + (source[a + 1] - source[a]) * (at - a)) : source[Math.Min(a, frames - 1)];
                    result[i] = (byte)(sbyte)Math.Max(-128, Math.Min(127, (int)Math.Round(s * 128)));
                }
                return result;
            }
            pos += 8 + size + (size & 1);
        }
        throw new FormatException(path + ": no data");
    }

    static void Word(List<byte> b, int v) { b.Add((byte)(v >> 8)); b.Add((byte)v); }

    static void Long(List<byte> b, int v) { Word(b, v >> 16); Word(b, v); }
}
