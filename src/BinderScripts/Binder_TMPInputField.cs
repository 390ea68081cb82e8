/*
 * Binds a TMP_InputField's text in both directions. It writes on every keystroke when
 * TriggerOnType is set, and otherwise when editing ends. FindAndFix is a context-menu helper that
 * logs every binder in the active scene, inactive ones included, whose field is not single-line.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(TMP_InputField))]
public class Binder_TMPInputField : Binder_Base
{
	public bool AutoFocus;
	public bool TriggerOnType;

    [ContextMenu("Find fields that should be fixed")]
    public void FindAndFix()
    {
        foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach(Binder_TMPInputField binder in root.GetComponentsInChildren<Binder_TMPInputField>(true))
            {
                if (binder.Text.lineType != TMP_InputField.LineType.SingleLine)
                {
                    Debug.Log("This?", binder.gameObject);
                }
            }
        }
    }

    public TMP_InputField Text => GetComponent<TMP_InputField>();

    public override void OnEnable()
	{
		if (TriggerOnType)
		{
			// Clearing runtime listeners first keeps repeated OnEnable calls from stacking
			// duplicate handlers.
			Text.onValueChanged.RemoveAllListeners();
			Text.onValueChanged.AddListener(value =>
            {
				BoundValue = value;
			});
		}
		else
		{
			Text.onEndEdit.RemoveAllListeners();
			Text.onEndEdit.AddListener(value =>
			{
				BoundValue = value;
			});
		}
		if (AutoFocus)
		{
			Text.Select();
			Text.ReleaseSelection();
		}
		base.OnEnable();
	}

    public override void RefreshUI()
    {
        var value = BoundValue ?? "";
        // Single-line fields show the value trimmed; null shows as empty.
        if (Text.lineType == TMP_InputField.LineType.SingleLine)
        {
            value = value.Trim();
        }
        Text.text = value;
    }
}
