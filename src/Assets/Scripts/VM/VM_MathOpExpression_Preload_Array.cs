/*
 * Loads one element of an array variable into a data register, widening it from the variable's
 * size. Lookup tables are addressed from a pointer in A3 instead of A0.
 */
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;
using static Assets.Scripts.VM.MathOpExpression;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Loads an element of an array variable
	/// </summary>
	public class MathOpExpression_Preload_Array : MathOpExpression_Preload_Base
	{
		public string Variable;
		public string ArrayIndex;

		public MathOpExpression_Preload_Array(string variable, string arrayIndex)
		{
			Variable = variable;
			ArrayIndex = arrayIndex;
		}

		public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
		{
			var (variable, _) = VM_Variable.TryGet(Variable);

			// Starts at twice the memory offset. LoadArrayAddress may change both this
			// displacement and the base register through ref.
			int variableIndexOverride = variable.MemoryOffset * 2;

			// Clearing the register first leaves the upper bits zero when a byte or word is
			// loaded.
			bytes.AddRange(M68K.MOVEConstant(Sizes.L, 0, dataRegister));
			var arrayAddressReg = AddressRegisters.A0;

			if (variable.IsLookupTable)
			{
				bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, 36, AddressRegisters.A3));
				arrayAddressReg = AddressRegisters.A3;
			}
			LoadArrayAddress(bytes, variable, ArrayIndex, ref arrayAddressReg, ref variableIndexOverride);

			// When fractions are not allowed, a fraction element is read as a word only and
			// reported as Word.
			if (!fractionAllowed && variable.ExpansionMode == ExpansionModes.Fraction)
			{
				expansionMode = ExpansionModes.Word;
				bytes.AddRange(M68K.MOVE(Sizes.W, arrayAddressReg, variableIndexOverride, dataRegister));
				return;
			}
			else
				expansionMode = variable.ExpansionMode;

			bytes.AddRange(M68K.MOVE(variable.M68KSize, arrayAddressReg, variableIndexOverride, dataRegister));
		}
	}
}
