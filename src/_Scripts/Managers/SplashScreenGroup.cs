/*
 * Holds one splash asset per edition, matching ResourceManager.Version.
 */
using System;

using UnityEngine;

[Serializable]
public class SplashScreenGroup {
    public TextAsset Free;
    public TextAsset Supporter;
    public TextAsset Gold;
    public TextAsset Ultimate;
}
