/*
 * Shows or hides Target depending on whether CodeManager's selected command matches one of the
 * listed combinations. Combinations are first narrowed by category, with Actor, Player, Projectile
 * and New treated as one group. Then the operation field for the command's category is compared. A
 * Compiler other than All also hides the target unless it equals Manager.Compiler.
 */
using Assets.Scripts.Compiler;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Binder_Special_CodeVisibility : Binder_Base
{
	/// <summary>
	/// One allowed entry; for a given command, only the operation field that belongs to the
	/// command's category is compared.
	/// </summary>
	[Serializable]
	public class Binder_Special_CodeVisibility_Combination
	{
		public CodeBlockCommand.Categories Category;
		public CodeBlockCommand.BasicOperationTypes BasicOperation;
		public CodeBlockCommand.ConditionalOperationTypes ConditionalOperation;
        public CodeBlockCommand.DisplayOperationTypes DisplayOperationTypes;
		public CodeBlockCommand.AudioOperationTypes AudioOperationTypes;
		public CodeBlockCommand.LevelOperationTypes LevelOperationType;
		public CodeBlockCommand.ActorOperationTypes ActorOperationType;
		public CodeBlockCommand.DialogueOperationTypes DialogueOperationType;
		public CodeBlockCommand.DataOperationTypes DataOperationType;
		public CodeBlockCommand.ControlOperationTypes ControlOperationType;
		public CodeBlockCommand.MathOperationTypes MathsOperationType;
		public CodeBlockCommand.PaletteOperationTypes PaletteOperationType;
    }

	public GameObject Target;
	public Compilers Compiler;
	public List<Binder_Special_CodeVisibility_Combination> Combinations;

	public void Awake()
    {
    }

	public CodeBlockCommand Command
    {
		get
        {
			return Singleton<CodeManager>.Instance.SelectedCommand;
        }
    }

	public IEnumerable<Binder_Special_CodeVisibility_Combination> ValidCombinations
    {
		get
        {
			// Actor-like commands accept any actor-like entry, so an entry with Category Player
			// also matches an Actor command when their ActorOperationType values are equal.
			switch(Command.Category)
            {
				case CodeBlockCommand.Categories.Actor:
				case CodeBlockCommand.Categories.Player:
				case CodeBlockCommand.Categories.Projectile:
				case CodeBlockCommand.Categories.New:
					return Combinations.Where(p =>
					p.Category == CodeBlockCommand.Categories.Actor ||
					p.Category == CodeBlockCommand.Categories.Player ||
					p.Category == CodeBlockCommand.Categories.Projectile ||
					p.Category == CodeBlockCommand.Categories.New);
				default:
					// Every other category needs an exact category match.
					return Combinations.Where(p => p.Category == Command.Category);
			}
		}
    }

	public bool IsVisible
    {
		get
        {
			// A missing command hides the target; this must run before ValidCombinations or the
			// switch below reads Command's fields.
			if (Command == null)
				return false;
			// Compilers.All makes the check independent of the compiler.
			if (Compiler != Compilers.All && Compiler != Manager.Compiler)
				return false;
			switch (Command.Category)
            {
				case CodeBlockCommand.Categories.Base:
					return ValidCombinations.Any(p => p.BasicOperation == Command.BasicOperationType);
				case CodeBlockCommand.Categories.Conditional:
					return ValidCombinations.Any(p => p.ConditionalOperation == Command.ConditionType);
				case CodeBlockCommand.Categories.Display:
					return ValidCombinations.Any(p => p.DisplayOperationTypes == Command.DisplayOperationType);
				case CodeBlockCommand.Categories.Audio:
					return ValidCombinations.Any(p => p.AudioOperationTypes == Command.AudioOperationType);
				case CodeBlockCommand.Categories.Level:
					return ValidCombinations.Any(p => p.LevelOperationType == Command.LevelOperationType);
				case CodeBlockCommand.Categories.New:
				case CodeBlockCommand.Categories.Player:
				case CodeBlockCommand.Categories.Actor:
				case CodeBlockCommand.Categories.Projectile:
					return ValidCombinations.Any(p => p.ActorOperationType == Command.ActorOperationType);
				case CodeBlockCommand.Categories.Dialogue:
					return ValidCombinations.Any(p => p.DialogueOperationType == Command.DialogueOperationType);
				case CodeBlockCommand.Categories.Data:
					return ValidCombinations.Any(p => p.DataOperationType == Command.DataOperationType);
				case CodeBlockCommand.Categories.Controls:
					return ValidCombinations.Any(p => p.ControlOperationType == Command.ControlOperationType);
				case CodeBlockCommand.Categories.Maths:
					return ValidCombinations.Any(p => p.MathsOperationType == Command.MathsOperationType);
				case CodeBlockCommand.Categories.Palette:
					return ValidCombinations.Any(p => p.PaletteOperationType == Command.PaletteOperationType);
				// Variable commands have no operation type to compare, so any entry in the
				// Variable category shows the target.
				case CodeBlockCommand.Categories.Variable:
					return ValidCombinations.Any();
			}

			// Categories without a case stay hidden.
			return false;
        }
    }

	public override void RefreshUI()
    {
		var visible = IsVisible;
		// SetActive is called only when the state actually changes.
		if(Target.gameObject.activeSelf != visible)
        {
            Target.gameObject.SetActive(visible);
        }
	}
}
