/*
 * Sets every child TextMeshPro label to bold and underlined when true, or to normal when false.
 */
using TMPro;
using UnityEngine;

public class TabButtonStyler : MonoBehaviour
{
    public void SetValue(bool value)
    {
        foreach (var text in GetComponentsInChildren<TextMeshProUGUI>())
        {
            text.fontStyle = value ? TMPro.FontStyles.Bold | TMPro.FontStyles.Underline : FontStyles.Normal;
        }
    }
}
