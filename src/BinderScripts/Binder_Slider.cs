/*
 * Binds a Slider in both directions; on refresh its maximum comes from the view-model field named
 * ID + "_max".
 */
using UnityEngine.UI;

public class Binder_Slider : Binder_Base
{
	Slider Slider => GetComponent<Slider>();
	public override void OnEnable()
	{
		Slider.onValueChanged.RemoveAllListeners();
		Slider.onValueChanged.AddListener((value) => { BoundValue = value.ToString(); });
		base.OnEnable();
	}

	public override void RefreshUI()
	{
		int boundValue = BoundValue.ToInt();
		Slider.maxValue = ViewModel.GetValue(ID + "_max").ToInt();
		Slider.value = boundValue;
	}
}
