/*
 * Copies the bound value into the TextMeshProUGUI text on each refresh.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class Binder_Label : Binder_Base
{
	public override void RefreshUI()
    {
		GetComponent<TextMeshProUGUI>().text = BoundValue;
	}
}
