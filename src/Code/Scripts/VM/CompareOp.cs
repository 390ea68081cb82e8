/*
 * Compiles a comparison between two parsed math expressions into Motorola 68000 code that ends in
 * a conditional branch. Parse builds the operand expressions. Serialize loads the first operand
 * into D0 and the second into D1, emits TST, BTST or CMP depending on the comparison kind, and
 * then appends a branch on either the condition or its inverse. Length runs Serialize with offset
 * 0 and errors ignored only to count the bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scorpion.Entities;
using static M68K_CSharp.M68K;
using static M68K_CSharp.DataRegisters;
using M68K_CSharp;
using Assets.Scripts.Entities;

namespace Assets.Scripts.VM {
	/// <summary>
	/// An operation that compares two math expressions.
	/// </summary>
	public class CompareOp {
		/// <summary>
		/// The first math expression.
		/// </summary>
		public MathOpExpression MathOps1;

		/// <summary>
		/// The second math expression.
		/// </summary>
		public MathOpExpression MathOps2;

		/// <summary>
		/// The comparison style to use.
		/// </summary>
		public Comparisons Comparison;

		/// <summary>
		/// The command source to display if an error is caught.
		/// </summary>
		public CodeblockCommandCondition Source;

		/// <summary>
		/// Size in bytes.
		/// </summary>
		public int Length { get { return Serialize(destinationOffset: 0, ignoreErrors: true, reverse: true).Count(); } }

		/// <summary>
		/// Convert a math equation to bytecode.
		/// </summary>
		internal static CompareOp Parse(string variable, Comparisons comparison = Comparisons.NotZero, string expression = "", CodeblockCommandCondition source = null) {
			// NotZero uses only the first operand, so any second expression is discarded and
			// parsed as empty.
			if (comparison == Comparisons.NotZero) {
				expression = "";
			}

			return new CompareOp() {
				MathOps1 = MathOpExpression.Parse(variable),
				MathOps2 = MathOpExpression.Parse(expression),
				Comparison = comparison,
				Source = source
			};
		}

		/// <summary>
		/// Convert this MathOpsParser into Motorola 68000 bytecode.
		/// </summary>
		/// <param name="reverse">If true, return if the statement is false.</param>
		internal IEnumerable<byte> Serialize(int destinationOffset, bool ignoreErrors, bool reverse = true) {
			var line = new List<byte>();
			ExpansionModes size;

			// AddMathOps leaves the first value in D0 and returns its operand size, which sets the
			// width of the TST or CMP.
			size = line.AddMathOps(MathOps1, DataRegisters.D0);
			switch (this.Comparison) {
				case Comparisons.NotZero:
					line.AddRange(TST(size.ToSize(), D0));
					break;
				case Comparisons.BitTest:
				case Comparisons.BitTestZero:
					// For bit tests the second operand's size is unused: BTST takes the bit number
					// from D1 and tests that bit of D0.
					line.AddMathOps(MathOps2, DataRegisters.D1);
					line.AddRange(BTST(D1, D0));
					break;
				default:
					var size2 = line.AddMathOps(MathOps2, DataRegisters.D1);
					// Each register is expanded using its own size and the other's, so both reach
					// a common width before CMP. The width returned for D0 becomes the compare
					// size.
					size = MathOpExpression.Expand(line, DataRegisters.D0, size, size2);
					MathOpExpression.Expand(line, DataRegisters.D1, size2, size);
					// CMP D1,D0 sets the flags from D0 minus D1, so LessThan means the first
					// expression is below the second.
					line.AddRange(CMP(size.ToSize(), D1, D0));
					break;
			}

			// Makes the branch offset relative to the end of the compare code. For example, a
			// target 40 bytes away with 12 bytes of compare code gives 28.
			destinationOffset -= line.Count;
			// With reverse set, the branch is taken when the comparison is false, so execution
			// falls through only when it holds. For example, LessThan branches on
			// GreaterThanOrEqual.
			if (reverse) {
				switch (this.Comparison) {
					case Comparisons.NotZero:
						line.AddRange(B(ConditionCodes.Equal, destinationOffset, ignoreErrors));
						break;
					case Comparisons.Equals:
						line.AddRange(B(ConditionCodes.NotEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.NotEquals:
						line.AddRange(B(ConditionCodes.Equal, destinationOffset, ignoreErrors));
						break;
					case Comparisons.LessThan:
						line.AddRange(B(ConditionCodes.GreaterThanOrEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.LessThanOrEqual:
						line.AddRange(B(ConditionCodes.GreaterThan, destinationOffset, ignoreErrors));
						break;
					case Comparisons.GreaterThan:
						line.AddRange(B(ConditionCodes.LessThanOrEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.GreaterThanOrEqual:
						line.AddRange(B(ConditionCodes.LessThan, destinationOffset, ignoreErrors));
						break;
					// BTST sets Z when the tested bit is clear, so BitTest skips on Equal (bit
					// clear) and BitTestZero skips on NotEqual (bit set).
					case Comparisons.BitTest:
						line.AddRange(B(ConditionCodes.Equal, destinationOffset, ignoreErrors));
						break;
					case Comparisons.BitTestZero:
						line.AddRange(B(ConditionCodes.NotEqual, destinationOffset, ignoreErrors));
						break;
				}
			} else {
				// Without reverse, the branch is taken when the comparison holds, using the same
				// condition the comparison names.
				switch (this.Comparison) {
					case Comparisons.NotZero:
						line.AddRange(B(ConditionCodes.NotEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.Equals:
						line.AddRange(B(ConditionCodes.Equal, destinationOffset, ignoreErrors));
						break;
					case Comparisons.NotEquals:
						line.AddRange(B(ConditionCodes.NotEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.LessThan:
						line.AddRange(B(ConditionCodes.LessThan, destinationOffset, ignoreErrors));
						break;
					case Comparisons.LessThanOrEqual:
						line.AddRange(B(ConditionCodes.LessThanOrEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.GreaterThan:
						line.AddRange(B(ConditionCodes.GreaterThan, destinationOffset, ignoreErrors));
						break;
					case Comparisons.GreaterThanOrEqual:
						line.AddRange(B(ConditionCodes.GreaterThanOrEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.BitTest:
						line.AddRange(B(ConditionCodes.NotEqual, destinationOffset, ignoreErrors));
						break;
					case Comparisons.BitTestZero:
						line.AddRange(B(ConditionCodes.Equal, destinationOffset, ignoreErrors));
						break;
				}
			}
			return line;
		}
	}
}
