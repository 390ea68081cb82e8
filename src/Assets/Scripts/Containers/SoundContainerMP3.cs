/*
 * Sets MPEG decoding and the "mp3" extension for the Unity sound loader inherited from
 * SoundContainerUnity.
 */
using Assets;
using Assets.Scripts;
using UnityEngine;
using AudioType = UnityEngine.AudioType;

namespace Assets.Scripts.Containers
{
    public class SoundContainerMP3 : SoundContainerUnity
    {
        public override AudioType AudioType => AudioType.MPEG;
        public override string Extension => "mp3";
    }
}
