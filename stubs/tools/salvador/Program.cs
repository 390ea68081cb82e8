// Stand-in for salvador, the ZX0 compressor the Amiga compiler runs (CartridgeBank, Compiler_Amiga ADF output):
// `salvador [-n <passes>] [-stats] infile outfile` compresses infile into the ZX0 (version 2) format that the
// standard ZX0 decompressors read. The parse is a lazy greedy one rather than salvador's optimal one.
// -n (salvador's parse tuning) is accepted and has no effect here. -stats prints the compressed data's statistics,
// ending with the safe distance (delta) that in-place decompression needs.
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads the whole input file, rejects an empty one or an I/O error with exit code 100, and
/// compresses it in one pass. Zx0 indexes positions by their next three bytes in hash chains. It
/// tries offsets 1 to 4 plus at most 256 chain candidates within 32640 bytes. It puts a match off
/// by one byte when the next position offers one at least two bytes longer. Bits go into flag bytes
/// placed ahead of their data. Read and WriteByte track how far input consumed runs ahead of output
/// written, which gives the safe distance.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        bool stats = false;
        var files = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-n": i++; break;
                case "-stats": stats = true; break;
                default:
                    if (args[i].StartsWith("-")) { Console.Error.WriteLine("salvador: unknown option " + args[i]); return 100; }
                    files.Add(args[i]);
                    break;
            }
        }
        if (files.Count != 2)
        {
            Console.Error.WriteLine("usage: salvador [-n <passes>] [-stats] infile outfile");
            return 100;
        }
        byte[] input;
        try { input = File.ReadAllBytes(files[0]); }
        catch (IOException e) { Console.Error.WriteLine("salvador: " + e.Message); return 100; }
        if (input.Length == 0) { Console.Error.WriteLine("salvador: empty input"); return 100; }

        var compressor = new Zx0(input);
        var output = compressor.Compress(out int delta);
        File.WriteAllBytes(files[1], output);
        Console.WriteLine($"Compressed '{files[0]}' {input.Length} into {output.Length} bytes ==> {output.Length * 100.0 / input.Length:0.00} %");
        if (stats)
        {
            Console.WriteLine($"Tokens: literals: {compressor.Literals} rep matches: {compressor.RepMatches} matches: {compressor.Matches}");
            Console.WriteLine($"Safe distance: {delta}");
        }
        return 0;
    }
}

/// <summary>ZX0 version 2: literal runs, matches at the last offset (only after literals) and matches at a new offset.</summary>
public class Zx0
{
    const int MaxOffset = 32640;
    const int MaxLength = 65535;
    readonly byte[] input;
    readonly List<byte> output = new List<byte>();
    int bitIndex, bitMask;
    bool backtrack;
    int diff, maxDiff;
    public int Literals, RepMatches, Matches;

    public Zx0(byte[] input)
    {
        this.input = input;
    }

    public byte[] Compress(out int delta)
    {
        var head = new Dictionary<int, int>();
        var chain = new int[input.Length];
        int lastOffset = 1, position = 0, literalStart = 0, inserted = 0;

        // the positions before 'at' become match sources
        void Insert(int at)
        {
            for (; inserted < at && inserted + 2 < input.Length; inserted++)
            {
                int key = input[inserted] << 16 | input[inserted + 1] << 8 | input[inserted + 2];
                chain[inserted] = head.TryGetValue(key, out int previous) ? previous : -1;
                head[key] = inserted;
            }
        }

        int MatchLength(int at, int offset)
        {
            int length = 0;
            while (at + length < input.Length && length < MaxLength && input[at + length] == input[at + length - offset]) length++;
            return length;
        }

        void LongestMatch(int at, out int length, out int offset)
        {
            length = 0;
            offset = 0;
            for (int d = 1; d <= 4 && d <= at; d++)
            {
                int l = MatchLength(at, d);
                if (l > length) { length = l; offset = d; }
            }
            if (at + 2 >= input.Length) return;
            int key = input[at] << 16 | input[at + 1] << 8 | input[at + 2];
            int steps = 256;
            for (int j = head.TryGetValue(key, out int first) ? first : -1; j >= 0 && at - j <= MaxOffset && steps-- > 0; j = chain[j])
            {
                int l = MatchLength(at, at - j);
                if (l > length) { length = l; offset = at - j; }
            }
        }

        void FlushLiterals()
        {
            if (position == literalStart) return;
            if (literalStart != 0) WriteBit(0);
            WriteGamma(position - literalStart, false);
            for (int i = literalStart; i < position; i++)
            {
                WriteByte(input[i]);
                Read(1);
            }
            Literals++;
        }

        // the first byte is always a literal; a match at the last offset only follows literals
        position = 1;
        while (position < input.Length)
        {
            Insert(position);
            bool literalsPending = position > literalStart;
            int repLength = literalsPending ? MatchLength(position, lastOffset) : 0;
            LongestMatch(position, out int length, out int offset);
            if (literalsPending && repLength > 0 && repLength + 1 >= length)
            {
                FlushLiterals();
                WriteBit(0);
                WriteGamma(repLength, false);
                Read(repLength);
                RepMatches++;
                position += repLength;
                literalStart = position;
            }
            else if (length >= 3 || (length == 2 && offset <= 128))
            {
                // a lazy look one byte ahead
                if (position + 1 < input.Length)
                {
                    Insert(position + 1);
                    LongestMatch(position + 1, out int nextLength, out _);
                    if (nextLength > length + 1) { position++; continue; }
                }
                FlushLiterals();
                WriteBit(1);
                WriteGamma((offset - 1) / 128 + 1, true);
                WriteByte((byte)((127 - (offset - 1) % 128) << 1));
                backtrack = true;
                WriteGamma(length - 1, false);
                Read(length);
                Matches++;
                position += length;
                literalStart = position;
                lastOffset = offset;
            }
            else
                position++;
        }
        FlushLiterals();

        // end marker
        WriteBit(1);
        WriteGamma(256, true);

        delta = Math.Max(0, maxDiff + output.Count - input.Length);
        return output.ToArray();
    }

    void Read(int count)
    {
        diff += count;
        if (diff > maxDiff) maxDiff = diff;
    }

    void WriteByte(byte value)
    {
        output.Add(value);
        diff--;
    }

    void WriteBit(int value)
    {
        if (backtrack)
        {
            if (value != 0) output[output.Count - 1] |= 1;
            backtrack = false;
            return;
        }
        if (bitMask == 0)
        {
            bitMask = 128;
            bitIndex = output.Count;
            WriteByte(0);
        }
        if (value != 0) output[bitIndex] |= (byte)bitMask;
        bitMask >>= 1;
    }

    /// <summary>Interlaced Elias gamma code; the offset's high part has its data bits inverted.</summary>
    void WriteGamma(int value, bool invert)
    {
        int i = 2;
        while (i <= value) i <<= 1;
        i >>= 1;
        while ((i >>= 1) > 0)
        {
            WriteBit(0);
            WriteBit(invert ? ((value & i) == 0 ? 1 : 0) : ((value & i) != 0 ? 1 : 0));
        }
        WriteBit(1);
    }
}
