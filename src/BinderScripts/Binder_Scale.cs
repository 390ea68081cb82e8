/*
 * Sets X and Y local scale from the bound vector; Z stays 1.
 */
using UnityEngine;

public class Binder_Scale : Binder_Base
{
	public override void RefreshUI()
    {
		var value = BoundVector;
		transform.localScale = new Vector3(value.x, value.y, 1);
	}
}
