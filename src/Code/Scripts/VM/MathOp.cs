using System;
using Assets.Scripts.Entities;
using Scorpion.Entities;
using static M68K_CSharp.M68K;
using static M68K_CSharp.DataRegisters;
using M68K_CSharp;

namespace Assets.Scripts.VM {
	/// <summary>
	/// One operand of a math expression. MathOpType decides whether the constant or the variable
	/// fields apply, and Source and Preload only serve bytecode output.
	/// </summary>
	public class MathOp {
		/// <summary>
		/// The type of operation, either a constant or variable math op.
		/// Constants are values that can change between RAT Hacks.
		/// Variables are index into data that the person playing cannot change.
		/// </summary>
		public MathOpTypes MathOpType;

		/// <summary>
		/// Value of this operation if it's a constant.
		/// </summary>
		public double ConstantValue;

		/// <summary>
		/// Name of this operation's variable if it is not a constant.
		/// </summary>
		public string VariableValue;

		/// <summary>
		/// Index of the variable to initialize.
		/// </summary>
		public int VariableIndex;

		//Only used when serializing to bytecode
		#region no export
		/// <summary>
		/// The original mathematical operation, used only when yielding code.
		/// </summary>
		internal string Source;

		/// <summary>
		/// How this mathematical operation is loaded in the bytecode.
		/// </summary>
		internal MathOpExpression_Preload_Base Preload;
		#endregion
	}
}
