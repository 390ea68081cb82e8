// Stand-in for PicoAdp: the Sega Pico ADPCM encoder the Mega Drive compiler calls.
namespace PicoAdp
{
    public static class PicoAdpManager
    {
    }
}
