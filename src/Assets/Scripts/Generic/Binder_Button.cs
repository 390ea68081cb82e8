/*
 * Connects the UI Button on the same object to the view model action for ID, and also triggers
 * that action from a key. On enable, the button's runtime click listeners are replaced with
 * DoAction. Each frame the action fires when PressKey goes down with no modifier held, no UI
 * element selected and the SoundTestManager object inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class Binder_Button : Binder_Base
{
    UnityEngine.UI.Button Button;

    public KeyCode PressKey;

    /// <summary>
    /// Editor context-menu helper that logs every assigned PressKey in the active scene, inactive
    /// objects included, with the binder as the log context.
    /// </summary>
    [ContextMenu("KeyReport")]
    public void KeyReport()
    {
        var allRoots = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (var root in allRoots)
        {
            var allMyBinders = root.GetComponentsInChildren<Binder_Button>(true);
            foreach (var aButton in allMyBinders)
            {
                if (aButton.PressKey != KeyCode.None)
                    Debug.Log(aButton.PressKey, aButton);
            }
        }
    }

    public override void OnEnable()
    {
        Button = GetComponent<UnityEngine.UI.Button>();
        // Clearing listeners first keeps repeated enables from adding DoAction more than once.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(DoAction);
        base.OnEnable();
    }

    public override void RefreshUI()
    {
    }

    public void Update()
    {
        if (PressKey != KeyCode.None && 
            UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null &&
            (Input.GetKeyDown(PressKey) &&
            !Input.GetKey(KeyCode.LeftControl) &&
            !Input.GetKey(KeyCode.RightControl) &&
            !Input.GetKey(KeyCode.LeftAlt) &&
            !Input.GetKey(KeyCode.RightAlt) &&
            !Input.GetKey(KeyCode.LeftShift) &&
            !Input.GetKey(KeyCode.RightShift) &&
            !Input.GetKey(KeyCode.LeftCommand) &&
            !Input.GetKey(KeyCode.RightCommand)
            ) &&
            !Singleton<SoundTestManager>.Instance.gameObject.activeSelf)
            DoAction();
    }
}
