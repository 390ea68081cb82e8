/*
 * Binary container for 8SVX sound files that turns the IFF sample data into a Unity AudioClip; it
 * never reports itself as usable for CD music.
 */
using Assets.Scripts.Containers.ContainerInterfaces;
using UnityEngine;

public class SoundContainer8SVX : ContainerBaseBinary, ISoundContainer
{
    public override string Extension
    {
        get
        {
            return "8svx";
        }
    }

    public bool CanBeCDMusic
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Reads the header and raw bytes with ParseIFF, then maps each byte as a signed sample to a
    /// float: -128 becomes -1 and 127 becomes 1.
    /// </summary>
    public AudioClip ToClip(int period)
    {
        var header = Functions.ParseIFF(FilePath, ID, out var rawSound);
        var floats = new float[rawSound.Count];

        for (var index = 0; index < rawSound.Count; index++)
        {
            var octetSample = (sbyte)rawSound[index];
            floats[index] = (octetSample + 0.5f) / 127.5f;
        }

        // The header's sample frequency and the caller's period go to ConvertSound together with
        // the float samples.
        return Functions.ConvertSound(ID, floats, header.Frequency.unsignedValue, period, 1);
    }
}
