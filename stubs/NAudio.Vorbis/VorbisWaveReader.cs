// Stand-in for NAudio.Vorbis (not served): VorbisWaveReader over the served NVorbis decoder.
namespace NAudio.Vorbis
{
    public class VorbisWaveReader
    {
    }
}
