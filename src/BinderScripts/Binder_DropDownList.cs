/*
 * Shows a bound string through a CustomDropdown in one of two modes. When BigListName is set, the
 * dropdown only displays the current value, and each child Button is rewired to open a
 * LookupManager pop-up whose callback writes the chosen value back. Otherwise the item list is
 * rebuilt from the SourceID values, with an optional blank entry, and selecting an item writes its
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using Michsky.UI.ModernUIPack;
using UnityEngine;
using UnityEngine.Events;

public class Binder_DropDownList : Binder_Base
{
    public string SourceID;
    public string BlankString;
    public bool HasNoneOption = true;

    public string BigListName;
    public bool SortAlphabetically;

    public bool DisplayFullName;

    CustomDropdown CustomDropdown => GetComponent<CustomDropdown>();

    public override void RefreshUI()
    {
        if (!Manager.Instance)
            return;

        if (!string.IsNullOrWhiteSpace(BigListName))
        {
            var boundValue = BoundValue;
            if (string.IsNullOrWhiteSpace(boundValue))
            {
                CustomDropdown.selectedText.text = BlankString;
            }
            else
            {
                var values = Manager.Instance.GetDropdownValues(SourceID);
                // With DisplayFullName, the key paired with the bound value is shown; if no pair
                // matches, the raw value is shown.
                if (DisplayFullName && values.Any(p => p.Value == boundValue))
                {
                    CustomDropdown.selectedText.text = values.First(p => p.Value == boundValue).Key;
                }
                else
                {
                    CustomDropdown.selectedText.text = boundValue;
                }
            }
            // Turning off the dropdown and its icon buttons, and replacing each Button's click
            // event, makes a click open the pop-up instead of the list.
            CustomDropdown.enabled = false;
            foreach (var item in GetComponentsInChildren<ButtonManagerIcon>())
                item.enabled = false;
            foreach (var item in GetComponentsInChildren<UnityEngine.UI.Button>())
            {
                item.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
                item.onClick.AddListener(BigListOpen);
            }
        }
        else
        {
            CustomDropdown.dropdownItems.Clear();
            // -1 means no selection unless the blank entry or AddDDL sets one.
            CustomDropdown.selectedItemIndex = -1;
            var boundValue = BoundValue;
            if (!string.IsNullOrWhiteSpace(BlankString))
            {
                CustomDropdown.selectedItemIndex = 0;
                AddDDL(BlankString, "", boundValue);
            }

            var values = Manager.Instance.GetDropdownValues(SourceID);
            if (SortAlphabetically)
                values.Sort((x, y) => x.Value.CompareTo(y.Value));
            foreach (var kv in values)
            {
                // Only the displayed key goes through TrimToLowerInvariant; selection stores
                // kv.Value unchanged.
                AddDDL(Functions.TrimToLowerInvariant(kv.Key), kv.Value, boundValue);
            }
            CustomDropdown.SetupDropdown();
        }
    }

    internal void BigListOpen()
    {
        var potentialValues = new List<KeyValuePair<string, string>>();
        if (HasNoneOption)
            potentialValues.Add(new KeyValuePair<string, string>(LookupManager.NoneString, ""));
        potentialValues.AddRange(Manager.Instance.GetDropdownValues(SourceID));
        var boundValue = BoundValue;
        if (boundValue != null)
            boundValue = Functions.TrimToLowerInvariant(boundValue);
        LookupManager.Instance.PopUp(potentialValues, boundValue, BigListCallback, BigListName, SortAlphabetically);
    }

    private void BigListCallback(string value)
    {
        BoundValue = value;
    }

    void AddDDL(string key, string value, string boundValue)
    {
        var item = new CustomDropdown.Item
        {
            itemName = key,
            OnItemSelection = new UnityEvent()
        };
        item.OnItemSelection.AddListener(() =>
        {
            BoundValue = value;
        });
        CustomDropdown.dropdownItems.Add(item);
        // A later item with an equal value takes the selection, so the last match wins.
        if (value == boundValue)
            CustomDropdown.selectedItemIndex = CustomDropdown.dropdownItems.Count - 1;
    }
}
