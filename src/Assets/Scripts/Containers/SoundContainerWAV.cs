/*
 * Sets WAV decoding and the "wav" extension for the Unity sound loader inherited from
 * SoundContainerUnity.
 */
using Assets;
using Assets.Scripts;
using UnityEngine;
using AudioType = UnityEngine.AudioType;

namespace Assets.Scripts.Containers
{
    public class SoundContainerWAV : SoundContainerUnity
    {
        public override AudioType AudioType => AudioType.WAV;
        public override string Extension => "wav";
    }
}
