using Scorpion.Entities;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class AnimationManagerEventVisibility
{
    public GameObject GameObject;
    public FrameEventType FrameEventType;
}
