/*
 * Contract for operand loaders: append code that loads a value into dataRegister and report its
 * width.
 */
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
	public abstract class MathOpExpression_Preload_Base
	{
		public abstract void Serialize(List<byte> bytes, M68K_CSharp.DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode);
	}
}
