using UnityEngine;

//This script is for categorized menus where only one side of the screen should be shown.
//If one of its siblings is enabled, it will disable itself. It will do nothing when disabled.
[ExecuteInEditMode]
public class StateSwitcher : MonoBehaviour
{
    /// <summary>
    /// Turning off then on forces OnEnable to run again, hiding siblings even when already active.
    /// </summary>
    public void ReEnable()
    {
        gameObject.SetActive(false);
        gameObject.SetActive(true);
    }
    private void OnEnable()
    {
        // This search also finds the parent's own StateSwitcher and, by default, only active ones.
        var children = transform.parent.GetComponentsInChildren<StateSwitcher>();
        foreach (StateSwitcher state in children)
        {
            if (state == this || state.transform == transform.parent) //Skip self and parent menu group.
            {
                continue;
            }

            state.gameObject.SetActive(false);
        }
    }
}
