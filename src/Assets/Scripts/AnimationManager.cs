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
    public string SelectedAnimationID;

    internal void Open(string id)
    {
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
            data.ID = nameof(SelectedAnimationID);
            data.Value = item;
        }
        RefreshUI();
    }

    public override string GetValue(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "selectedanimationid":
                return SelectedAnimationID;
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
        }
        RefreshUI();
        base.SetValue(parameter, value);
    }
}
