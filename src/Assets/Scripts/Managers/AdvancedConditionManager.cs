/*
 * A dialog that edits the conditions of one conditional command. Open stores the view model and
 * the command, shows the dialog, and builds one template row for each filtered condition. Each
 * row's binders get the condition index added to their IDs. GetValue and SetValue split such an ID
 * at its last underscore into a field name and an index, then read or write that condition, and
 * pass any other ID to the base class. After each write the view model is told of the change and
 * the UI refreshes.
 */
using Scorpion.Entities;
using UnityEngine;

public class AdvancedConditionManager : ManagerBase<AdvancedConditionManager>
{
    public Transform ConditionListRoot;
    /// <summary>
    /// An inactive row of binders whose IDs end in "_"; each row gets the index of its condition appended
    /// </summary>
    public GameObject ConditionTemplate;

    private IConditionalViewModel ConditionalViewModel;
    private IConditional Command;

    /// <summary>
    /// The pair is stored before the dialog is shown and rebuilt, because ResetView and the
    /// accessors read Command.
    /// </summary>
    internal void Open(IConditionalViewModel vm, IConditional command)
    {
        ConditionalViewModel = vm;
        Command = command;
        gameObject.SetActive(true);
        ResetView();
    }

    public override void ResetView()
    {
        Functions.DestroyChildren(ConditionListRoot);
        // With no command, the old rows are still cleared and no new rows are built.
        if (Command == null) return;
        var conditions = Command.FilteredConditions();
        for (int i = 0; i < conditions.Count; i++)
        {
            var row = Instantiate(ConditionTemplate, ConditionListRoot, false);
            foreach (var binder in row.GetComponentsInChildren<Binder_Base>(true))
            {
                // Adds the row index to each binder ID: "leftside_" in row 2 becomes "leftside_2",
                // which the accessors parse back.
                binder.ID += i;
            }
            row.SetActive(true);
        }
        RefreshUI();
    }

    public override string GetValue(string parameter)
    {
        // LastIndexOf leaves any earlier underscores in the field name. An ID that has no
        // underscore goes to the base class.
        var split = parameter.LastIndexOf('_');
        if (Command == null || split < 0) return base.GetValue(parameter);
        // The index refers to the filtered list as it stands when the call is made.
        var condition = Command.FilteredConditions()[parameter.Substring(split + 1).ToInt()];
        switch (parameter.Substring(0, split).ToLowerInvariant())
        {
            case "leftside":
                return condition.LeftSide;
            case "comparison":
                return condition.Comparison.ToString();
            case "rightside":
                return condition.RightSide;
            case "comparisonnext":
                return condition.ComparisonNext.ToString();
        }
        return base.GetValue(parameter);
    }

    public override void SetValue(string parameter, string value)
    {
        var split = parameter.LastIndexOf('_');
        if (Command == null || split < 0)
        {
            base.SetValue(parameter, value);
            return;
        }
        var condition = Command.FilteredConditions()[parameter.Substring(split + 1).ToInt()];
        switch (parameter.Substring(0, split).ToLowerInvariant())
        {
            case "leftside":
                condition.LeftSide = value;
                break;
            case "comparison":
                condition.Comparison = value.ToEnum<Comparisons>();
                break;
            case "rightside":
                condition.RightSide = value;
                break;
            case "comparisonnext":
                condition.ComparisonNext = value.ToEnum<ComparisonNext>();
                // Only a ComparisonNext change rebuilds the rows from the command's filtered
                // conditions.
                ResetView();
                break;
        }
        // This runs after the switch even when the field name matched no case.
        ConditionalViewModel.OnExternalChange();
        RefreshUI();
    }

    public override void DoAction(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
            case "close":
                gameObject.SetActive(false);
                return;
        }
        base.DoAction(parameter);
    }
}
