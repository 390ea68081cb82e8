/*
 * Builds a conditional test from a list of compare operations whose branch displacements come from
 * absolute destinations. The For constructor only sets up an if-stack entry. The other constructor
 * parses the conditions, registers the command and places DestinationIfTrue right after its own
 * bytes. DestinationIfFalse is public and is not assigned in this class.
 */
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities;
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
	public class VM_Command_If : VM_Command
	{
		public enum ConditionTypes {If, While, Else, For}

		public int DestinationIfTrue;
		public int DestinationIfFalse;
		public List<CompareOp> CompareOps = new List<CompareOp>();
		public ConditionTypes ConditionType;
		public int StartOfCondition;
		public DebugDatabaseLineData DebugLine;

		// For only
		public string Variable;
		public string Step; 
		public string To;

		// While only
		internal int WhileReturn;


		/// <summary>
		/// Creates a For If
		/// </summary>
		public VM_Command_If(string variable, string step, string to)
		{
			// The For form pushes a new stack entry and points it at itself, but it is not added
			// to VM_Commands, so it contributes no bytes.
			var entry = new Compiler_Base.IfStackEntry();
			Compiler_Base.Instance.VM_IfStack.Add(entry);
			StartOfCondition = Compiler_Base.Instance.VM_Offset;
			ConditionType = ConditionTypes.For;
			Variable = variable;
			Step = step;
			To = to;
			entry.LastIf = this;
		}

		/// <summary>
		/// Creates an if from the conditions
		/// </summary>
		/// <param name="ifStackEntry"></param>
		/// <param name="conditions"></param>
		/// <param name="conditionType"></param>
		/// <param name="DebugLine"></param>
		public VM_Command_If(Compiler_Base.IfStackEntry ifStackEntry, IEnumerable<CodeblockCommandCondition> conditions, ConditionTypes conditionType, DebugDatabaseLineData DebugLine)
		{
			foreach (var condition in conditions)
			{
				CompareOps.Add(CompareOp.Parse(condition.LeftSide, condition.Comparison, condition.RightSide, condition));
			}

			Compiler_Base.Instance.VM_Commands.Add(this);
			ifStackEntry.LastIf = this;
			ConditionType = conditionType;
			StartOfCondition = Compiler_Base.Instance.VM_Offset;
			this.DebugLine = DebugLine;
			this.DebugLine.Description = "If ";
			foreach (var condition in conditions)
			{
				this.DebugLine.Description += condition.ToString();
			}

			// GetLength serializes the parsed ops, so this is the first address after the last
			// compare op.
			DestinationIfTrue = StartOfCondition + GetLength;
		}
		

		public override int GetLength
		{
			get
			{
				var bytes = new List<byte>();
				GetBytes(bytes);
				return bytes.Count;
			}
		}

		public override void GetBytes(List<byte> output)
		{
			// conditionTotal is the address of the current op, so each displacement is relative to
			// that op's start. With a start of 100 and a first op of length 8, the second op's
			// targets are measured from 108. An Or-linked op jumps to the true destination and any
			// other jumps to the false one, each with a different AddCompareOp flag.
			var conditionTotal = StartOfCondition;
			foreach (var condition in CompareOps)
			{
				if (condition.Source.ComparisonNext == ComparisonNext.Or)
					output.AddCompareOp(condition, DestinationIfTrue - conditionTotal, false);
				else
					output.AddCompareOp(condition, DestinationIfFalse - conditionTotal, true);

				conditionTotal += condition.Length;
			}
		}
	}
}
