/*
 * Sets Ogg Vorbis decoding and the "ogg" extension for the Unity sound loader inherited from
 * SoundContainerUnity.
 */
using Assets;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.Networking;
using AudioType = UnityEngine.AudioType;

namespace Assets.Scripts.Containers
{
    public class SoundContainerOgg : SoundContainerUnity
    {
        public override AudioType AudioType => AudioType.OGGVORBIS;
        public override string Extension => "ogg";
    }
}
