using System;
using NAudio.Wave;

namespace Scorpion.Export
{
    /// <summary>
    /// Converts a sample provider to 8-bit PCM, unsigned as a WAV file holds it (NAudio has the 16 and 24-bit ones).
    /// </summary>
    public class SampleToWaveProvider8 : IWaveProvider
    {
        private readonly ISampleProvider source;
        private float[] sourceBuffer = new float[0];

        public SampleToWaveProvider8(ISampleProvider source)
        {
            this.source = source;
            WaveFormat = new WaveFormat(source.WaveFormat.SampleRate, 8, source.WaveFormat.Channels);
        }

        public WaveFormat WaveFormat { get; }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (sourceBuffer.Length < count) sourceBuffer = new float[count];
            int samplesRead = source.Read(sourceBuffer, 0, count);
            for (int i = 0; i < samplesRead; i++)
            {
                int value = (int)Math.Round(sourceBuffer[i] * 128f + 128f);
                buffer[offset + i] = (byte)Math.Max(0, Math.Min(255, value));
            }
            return samplesRead;
        }
    }
}
