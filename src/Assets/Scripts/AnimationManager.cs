/*
 * Drives an editor panel that lists every key of Manager.Instance.AnimationStripDictionary and the
 * frames of the selected strip. Rows in both lists are cloned from a shared template and tagged
 * with a parameter name, which GetValue and SetValue match. Choosing an animation resets the frame
 * index to zero and rebuilds the frame list.
 */
using Assets.Scripts.Containers.ContainerInterfaces;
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

public class AnimationManager : ManagerBase<AnimationManager>
{
    public Transform AnimationListRoot;
    public Transform FrameListRoot;
    private string _selectedAnimationID;
    private int SelectedFrameID;

    public string SelectedAnimationID
    {
        get
        {
            return _selectedAnimationID;
        }
        set
        {
            _selectedAnimationID = value;
            // The old index could point past the end of a shorter strip, so it restarts at the
            // first frame.
            SelectedFrameID = 0;
            RefreshFrameList();
        }
    }

    IAnimationStripContainer SelectedAnimation
    {
        get
        {
            // An unset or unknown ID yields null rather than a failed dictionary lookup, letting
            // callers simply skip work.
            if (SelectedAnimationID == null || !Manager.Instance.AnimationStripDictionary.ContainsKey(SelectedAnimationID))
                return null;
            return Manager.Instance.AnimationStripDictionary[SelectedAnimationID];
        }
    }

    internal void Open(string id)
    {
        // Going through the property also rebuilds the frame list for this strip before the panel
        // opens.
        SelectedAnimationID = id;
        base.Open();
        RefreshUI();
    }

    public override void ResetView()
    {
        Functions.DestroyChildren(AnimationListRoot);
        foreach (var item in Manager.Instance.AnimationStripDictionary.Keys)
        {
            var data = Instantiate(Manager.Instance.GenericListTemplate);
            data.transform.SetParent(AnimationListRoot, false);
            // nameof gives "SelectedAnimationID", which matches the lowercase
            // "selectedanimationid" branches in GetValue and SetValue.
            data.ID = nameof(SelectedAnimationID);
            data.Value = item;
        }
        RefreshFrameList();
        RefreshUI();
    }

    void RefreshFrameList()
    {
        Functions.DestroyChildren(FrameListRoot);
        if (SelectedAnimation == null)
            return;
        for (int i = 0; i < SelectedAnimation.FrameCount; i++)
        {
            var frame = Instantiate(Manager.Instance.GenericListTemplate);
            frame.transform.SetParent(FrameListRoot, false);
            frame.ID = nameof(SelectedFrameID);
            frame.Value = i.ToString();
            // For i = 2 the label reads "Frame 2 (" plus that frame's DurationString and ")".
            frame.OverrideLabel = "Frame " + i + " (" + SelectedAnimation.GetFrame(i).DurationString() + ")";
        }
    }

    public override string GetValue(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "selectedanimationid":
                return SelectedAnimationID;
            case "selectedframeid":
                return SelectedFrameID.ToString();
        }
        return base.GetValue(parameter);
    }

    public override void SetValue(string parameter, string value)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "selectedanimationid":
                SelectedAnimationID = value;
                break;
            case "selectedframeid":
                // Unlike setting the animation, this leaves the frame list as it is.
                SelectedFrameID = value.ToInt();
                break;
        }
        // This runs for every parameter, matched or not, before the base call.
        RefreshUI();
        base.SetValue(parameter, value);
    }
}
