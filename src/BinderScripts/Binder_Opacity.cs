/*
 * Sets the CanvasGroup alpha from the bound value parsed as a number.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class Binder_Opacity : Binder_Base
{
	public override void RefreshUI()
    {
		Functions.ParseToDouble(BoundValue, out double val);
		GetComponent<CanvasGroup>().alpha = (float)val;
	}
}
