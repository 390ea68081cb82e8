/*
 * Binds a Toggle in both directions as "True"/"False". On refresh it sets the toggle without
 * notifying, so nothing is written back, and a value that fails to parse shows as off.
 */
using UnityEngine.Events;
using UnityEngine.UI;

public class Binder_Toggle : Binder_Base
{
    public Toggle Toggle;
    public Michsky.UI.ModernUIPack.ToggleAnim ToggleAnim;
	public override void OnEnable()
	{
		Toggle.onValueChanged.RemoveAllListeners();
		Toggle.onValueChanged.AddListener((value) => { BoundValue = value.ToString(); });
		base.OnEnable();
	}

    public override void RefreshUI()
    {
        bool.TryParse(BoundValue, out bool val);
        Toggle.SetIsOnWithoutNotify(val);
        ToggleAnim.TaskOnClick(val);
    }
}
