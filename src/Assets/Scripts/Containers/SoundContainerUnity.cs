/*
 * Loads a sound file into an AudioClip with UnityWebRequest, using the AudioType each subclass
 * supplies. A period of zero returns the decoded clip; any other period passes the raw samples to
 * Functions.ConvertSound.
 */
using Assets;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.Networking;
using AudioType = UnityEngine.AudioType;

namespace Assets.Scripts.Containers
{
    public abstract class SoundContainerUnity : ContainerBaseBinary, ContainerInterfaces.ISoundContainer
    {
        public bool CanBeCDMusic => true;
        public abstract AudioType AudioType { get; }
        public AudioClip ToClip(int period)
        {
            UnityWebRequest wr = UnityWebRequestMultimedia.GetAudioClip(FilePath, AudioType);
            wr.SendWebRequest();
            // Busy-waits until the request finishes, blocking the calling thread so ToClip can
            // return the clip directly.
            while (!wr.isDone)
            {
            }
            AudioClip clip = DownloadHandlerAudioClip.GetContent(wr);

            if (period == 0)
            {
                return clip;
            }
            else
            {
                // GetData fills interleaved samples, so the buffer is samples times channels, e.g.
                // 1000 stereo samples need 2000 floats.
                float[] sourceArr = new float[clip.samples * clip.channels];
                clip.GetData(sourceArr, 0);
                return Functions.ConvertSound(ID, sourceArr, clip.frequency, period, clip.channels);
            }
        }
    }
}
