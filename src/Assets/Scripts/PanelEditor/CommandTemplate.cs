/*
 * Row showing one command of the selected code block; RefreshDetails keys its line selector by ID
 * and writes the indented description.
 */
using Scorpion.Entities;
using TMPro;
using UnityEngine;

public class CommandTemplate : MonoBehaviour
{
    public Binder_SingleSelector LineSelector;
    public TextMeshProUGUI Text;

    public int ID;

    public CodeBlockCommand Command
    {
        get { return Singleton<CodeManager>.Instance.SelectedCodeBlock.Data.Commands[ID]; }
    }

    public void RefreshDetails(int displayOffset)
    {
        LineSelector.ID = "line_" + ID;
        LineSelector.Value = ID.ToString();
        // Four spaces per level; a negative offset gives none, and offset 2 gives eight.
        Text.text = new string(' ', Mathf.Max(displayOffset, 0) * 4) + Command.Description(Singleton<CodeManager>.Instance.SelectedCodeBlock);
    }
}
