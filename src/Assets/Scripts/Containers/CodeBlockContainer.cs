/*
 * Backs a codeblock stored as JSON as an ordered list of commands, and checks it before use.
 * SanityCheck balances conditions and, for each GOSUB, follows the called codeblock and everything
 * it reaches through GOTO or INLINE to reject yields; VerifyGosubYields_Inner reports any yield
 * against the calling line. The other members search commands for references, labels and save
 * targets.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Assets.Scripts;
using Scorpion.Entities;

[Serializable]
public class CodeBlockContainer : ContainerBaseJSON<CodeBlock> {
	public override string Extension {
		get {
			return "codeblock";
		}
	}

	public int CompileOrder {
		get {
			return Data.CompileOrder;
		}
	}

	/// <summary>
	/// Normalizes the word with TrimToLowerInvariant, then counts the commands that reference it:
	/// one per command, however many references that command holds.
	/// </summary>
	public int MatchWord(string word) {
		word = word.TrimToLowerInvariant ();
		int total = 0;
		foreach (CodeBlockCommand line in Data.Commands) {
			if (line.ContainsReference (this, word)) {
				total++;
			}
		}

		return total;
	}

	/// <summary>
	/// After opening the editor, selects the index of each command that references the keyword and
	/// refreshes the UI; a blank keyword only opens the editor.
	/// </summary>
	internal void Select(string keyword = null) {
		Singleton<CodeManager>.Instance.Open (ID);

		if (!string.IsNullOrWhiteSpace (keyword)) {
			for (int i = 0; i < Data.Commands.Count; i++) {
				CodeBlockCommand line = Data.Commands [i];
				if (line.ContainsReference (this, keyword)) {
					Singleton<CodeManager>.Instance.SelectedLines.Add (i);
				}
			}

			Singleton<CodeManager>.Instance.RefreshUI ();
		}
	}

	/// <summary>
	/// Copies drop every Variable-category command. The live Data is untouched because only the
	/// clone is filtered.
	/// </summary>
	public override byte[] SerializeCopy() {
		CodeBlock c = Data.JSONClone ();
		c.Commands.RemoveAll (p => p.Category == CodeBlockCommand.Categories.Variable);
		return JsonSerialize (c);
	}

	/// <summary>
	/// The condition depth sums ConditionOffset over every command, disabled ones included, and
	/// must end at 0: a positive total throws for missing end conditions, a negative one for extra
	/// ones. Line numbers start at 1, and each enabled GOSUB gets a fresh visited set.
	/// </summary>
	internal void SanityCheck() {
		int lineNumber = 1;
		int conditionDepth = 0;
		foreach (CodeBlockCommand line in Data.Commands) {
			conditionDepth += line.ConditionOffset;
			if (!line.Disabled && line.Category == CodeBlockCommand.Categories.Base && line.BasicOperationType == CodeBlockCommand.BasicOperationTypes.Gosub) {
				HashSet<string> checkedCodeblocks = new HashSet<string> ();
				CodeBlockContainer target = GetCodeBlockForLabel (line.Goto);
				if (target != null) {
					target.VerifyGosubYields_Inner (ID, lineNumber, checkedCodeblocks);
				}
			}

			lineNumber++;
		}

		if (conditionDepth > 0) {
			throw new SimpleException ("Codeblock " + ID + " has conditions without end conditions. Ensure every conditional command has a matching end condition.");
		}

		if (conditionDepth < 0) {
			throw new SimpleException ("Codeblock " + ID + " has redundant end conditions. Make sure to disable or delete any end conditions that are no longer needed.");
		}
	}

	/// <summary>
	/// Tries the label as a codeblock ID first. It then scans every codeblock for a Base Label
	/// command whose trimmed, lowercased label matches, returning the first such codeblock or null.
	/// </summary>
	CodeBlockContainer GetCodeBlockForLabel(string label) {
		label = label.TrimToLowerInvariant ();
		SortedDictionary<string, CodeBlockContainer> codeBlocks = Singleton<Manager>.Instance.CodeBlockDictionary;
		if (codeBlocks.ContainsKey (label)) {
			return codeBlocks [label];
		}

		foreach (CodeBlockContainer codeBlock in codeBlocks.Values) {
			foreach (CodeBlockCommand line in codeBlock.Data.Commands.Where (p => p.Category == CodeBlockCommand.Categories.Base && p.BasicOperationType == CodeBlockCommand.BasicOperationTypes.Label)) {
				if (line.Label.TrimToLowerInvariant () == label) {
					return codeBlock;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// The visited set stops a codeblock from being checked twice, so GOTO loops terminate. Yield
	/// or ScheduleEvent commands, at level or actor scope, throw the message naming the GOSUB's
	/// parent and line. GOTO and INLINE targets that are codeblock IDs are checked recursively with
	/// the same set. A target that is neither a codeblock nor in ValidLabels throws with this
	/// codeblock's 1-based line; disabled lines are still counted.
	/// </summary>
	internal void VerifyGosubYields_Inner(string parentId, int parentLineNumber, HashSet<string> checkedCodeblocks) {
		if (checkedCodeblocks.Contains (ID)) {
			return;
		}

		checkedCodeblocks.Add (ID);
		string yieldError = "Yielding codeblock '" + ID + "' is accessed from GOSUB in '" + parentId + "' at line " + parentLineNumber + ". Change that line to GOTO (if a return isn't needed) or INLINE (if a return is needed).";
		int lineNumber = 0;
		foreach (CodeBlockCommand line in Data.Commands) {
			lineNumber++;
			if (line.Disabled) {
				continue;
			}

			switch (line.Category) {
			case CodeBlockCommand.Categories.Base:
				switch (line.BasicOperationType) {
				case CodeBlockCommand.BasicOperationTypes.YieldOnLevel:
				case CodeBlockCommand.BasicOperationTypes.ScheduleEventOnLevel:
					throw new SimpleException (yieldError);
				case CodeBlockCommand.BasicOperationTypes.Goto:
				case CodeBlockCommand.BasicOperationTypes.InlineCodeblock:
					if (Singleton<Manager>.Instance.CodeBlockDictionary.ContainsKey (line.Goto)) {
						Singleton<Manager>.Instance.CodeBlockDictionary [line.Goto].VerifyGosubYields_Inner (parentId, parentLineNumber, checkedCodeblocks);
					} else if (!Singleton<Manager>.Instance.ValidLabels.Contains (line.Goto)) {
						throw new SimpleException ("Invalid goto in codeblock " + ID + " at line " + lineNumber);
					}
					break;
				}
				break;
			case CodeBlockCommand.Categories.Actor:
				if (line.ActorOperationType == CodeBlockCommand.ActorOperationTypes.Yield || line.ActorOperationType == CodeBlockCommand.ActorOperationTypes.ScheduleEvent) {
					throw new SimpleException (yieldError);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Adds the Goto target of each enabled Save or Load data command, and the set merges repeats.
	/// </summary>
	internal void AddSaveCodeblocks(HashSet<string> saveCodeblocks) {
		foreach (CodeBlockCommand line in Data.Commands) {
			if (line.Category == CodeBlockCommand.Categories.Data && !line.Disabled) {
				if (line.DataOperationType == CodeBlockCommand.DataOperationTypes.Save || line.DataOperationType == CodeBlockCommand.DataOperationTypes.Load) {
					saveCodeblocks.Add (line.Goto);
				}
			}
		}
	}

	/// <summary>
	/// Matches on the ID, or on the label of any Base Label command.
	/// </summary>
	internal bool MatchesFilter(string filter) {
		if (Functions.MatchesFilter (ID, filter)) {
			return true;
		}

		return Data.Commands.Any (code => code.Category == CodeBlockCommand.Categories.Base && code.BasicOperationType == CodeBlockCommand.BasicOperationTypes.Label && Functions.MatchesFilter (code.Label, filter));
	}
}
