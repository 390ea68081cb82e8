/*
 * Runs a modal pick-list popup. PopUp stores the key/value pairs, the callback and the preselected
 * value. ResetView builds one list entry per pair under ListRoot, and filter hides entries whose
 * label lacks the filter text. LastSelectedValue holds the highlighted value, and any SetValue
 * call closes the popup and hands a value to the callback. Update maps Escape to closing without a
 * callback, Return to confirming, and the arrow keys to moving the highlight with wraparound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LookupManager : ManagerBase<LookupManager>
{
    public List<Binder_SingleSelector> VariableList = new List<Binder_SingleSelector>();

    public TextMeshProUGUI ListName;
    public TMP_InputField InputField;

    public List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();
    private string filterValue = "";

    public string LastSelectedValue;

    public Transform ListRoot;

    private UnityAction<string> Callback;

    public void PopUp(List<KeyValuePair<string, string>> values, string lastSelectedValue, UnityAction<string> callback, string listName, bool alphabetical = false)
    {
        ListName.text = listName;
        if (string.IsNullOrWhiteSpace(lastSelectedValue))
        {
            // An empty or whitespace preselection becomes the none marker, which filter("") then
            // replaces with the first pair's value.
            LastSelectedValue = NoneString;
        }
        else
        {
            LastSelectedValue = lastSelectedValue;
        }
        Callback = callback;
        gameObject.SetActive(true);
        Values = values;
        if (alphabetical)
        {
            // This sorts the caller's list itself, because Values refers to the same list object.
            Values.Sort((x, y) => x.Key.CompareTo(y.Key));
        }
        filter("");
        ResetView();
        InputField.text = "";
        InputField.Select();
        InputField.ActivateInputField();
    }

    internal static string NoneString = "[ None ]";

    public void filter(string value)
    {
        filterValue = value.TrimToLowerInvariant();
        foreach (var v in VariableList)
        {
            var b = v.OverrideLabel.TrimToLowerInvariant().Contains(filterValue);
            // A hidden highlighted entry has its highlight cleared, so the block below can move it
            // to the first matching pair.
            if (b == false && v.Value == LastSelectedValue)
            {
                LastSelectedValue = ""; //LastSelectedValue would be hidden, then
            }
            v.gameObject.SetActive(b);
        }

        if (LastSelectedValue.IsNoneOrEmpty() || LastSelectedValue == NoneString)
        {
            //Take the first one
            var currentValues = Values.Where(p => p.Key.ToLowerInvariant().Contains(filterValue)).ToList();
            if (currentValues.Count > 0)
            {
                LastSelectedValue = currentValues[0].Value;
            }
        }

        RefreshUI();
    }

    private void ReturnValue(string value)
    {
        gameObject.SetActive(false);
        if (value == NoneString)
        {
            // The none marker reaches the callback as an empty string.
            Callback("");
        }
        else
        {
            Callback(value);
        }
    }

    public override void ResetView()
    {
        ListRoot.DestroyChildren();
        VariableList.Clear();
        foreach (var p in Values)
        {
            var v = Instantiate(Manager.Instance.GenericListTemplate);
            v.transform.SetParent(ListRoot, false);
            // Every entry carries this ID, for which GetValue answers LastSelectedValue instead of
            // echoing the parameter.
            v.ID = "___SelectedValue";
            v.OverrideLabel = p.Key;
            v.Value = p.Value;
            v.AlwaysTrigger = true;
            VariableList.Add(v);
        }
        RefreshUI();
    }

    public override string GetValue(string parameter) { return parameter == "___SelectedValue" ? LastSelectedValue : parameter; }

    /// <summary>
    /// Any set, whatever the parameter, confirms the value and closes the popup.
    /// </summary>
    public override void SetValue(string parameter, string value) { ReturnValue(value); }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes the popup without invoking the callback.
            gameObject.SetActive(false);
            return;
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            ReturnValue(LastSelectedValue);
            return;
        }
        var amount = 0;
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            amount = -1;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            amount = 1;
        }
        if (amount != 0)
        {
            var filteredValues = Values.Where(p => p.Key.ToLowerInvariant().Contains(filterValue)).ToList();
            if (filteredValues.Count() == 0)
            {
                return;
            }
            // An unfound highlight gives -1 here, so Down lands on 0 and Up gives -2, which wraps
            // below.
            int currIndex = filteredValues.FindIndex(p => p.Value == LastSelectedValue) + amount;
            if (currIndex < 0)
            {
                // Wraps negatives: with 5 entries, -2 becomes (-2 % 5 + 5) % 5 = 3.
                currIndex = (currIndex % filteredValues.Count() + filteredValues.Count()) % filteredValues.Count();
            }
            else if (currIndex >= filteredValues.Count())
            {
                // The step is at most 1, so passing the end lands on index 0.
                currIndex -= filteredValues.Count();
            }
            LastSelectedValue = filteredValues[currIndex].Value;
            RefreshUI();
        }
    }
}
