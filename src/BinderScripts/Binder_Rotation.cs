/*
 * Sets the RectTransform's world Z rotation from the bound number.
 */
using UnityEngine;

public class Binder_Rotation : Binder_Base
{
	public override void RefreshUI()
    {
		Functions.ParseToDouble(BoundValue, out double val);
		GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, (float)val);
	}
}
