/*
 * Binary music container that only sets its file extension to "mod".
 */
using Assets.Scripts.Containers.ContainerInterfaces;
using UnityEngine;

public class MusicModContainer : ContainerBaseBinary, IMusicContainer
{
    public override string Extension
    {
        get
        {
            return "mod";
        }
    }
}
