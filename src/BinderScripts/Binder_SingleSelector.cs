/*
 * Acts as one option in a single-choice group. Selecting writes Value to the binding. Refreshing
 * sets the label and enables Image when the bound value matches Value, ignoring case.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Binder_SingleSelector : Binder_Base
{
	public string Value;
	public bool IsUnselectable;
	public Image Image;
	public TextMeshProUGUI Text;
	public string OverrideLabel;

	public bool AlwaysTrigger;

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public bool CopyPaste;

	public void Selected()
    {
		if (BoundValue != Value || AlwaysTrigger)
        {
			BoundValue = Value;
			return;
		}

		// Selecting the option that is already chosen clears the binding only when IsUnselectable
		// is set.
		if (IsUnselectable)
			BoundValue = "";
	}

	public override void RefreshUI()
    {
		if (Text)
		{
			if (!string.IsNullOrWhiteSpace(OverrideLabel))
				Text.text = OverrideLabel;
			else
				Text.text = Value;
		}

		var boundValue = BoundValue;
		if (Value != null && boundValue != null)
			Image.enabled = boundValue.ToLowerInvariant() == Value.ToLowerInvariant();
		else
			Image.enabled = boundValue == Value;
	}
}
