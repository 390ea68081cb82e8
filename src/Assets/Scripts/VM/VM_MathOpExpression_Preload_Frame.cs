using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;
using static Assets.Scripts.VM.MathOpExpression;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Loads the current animation frame of an actor knowable at compile time
	/// </summary>
	public class MathOpExpression_Preload_Frame : MathOpExpression_Preload_Actor
	{
		public MathOpExpression_Preload_Frame(int entity, int offset) : base(entity, offset, ExpansionModes.Word) { }

		/// <summary>
		/// Yields (frame pointer - value read at the animation address) &gt;&gt; 4 as a word. For
		/// example, a difference of 48 gives 3.
		/// </summary>
		public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
		{
			expansionMode = ExpansionModes.Word;

			// Find entity
			bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));
			// Get current frame pointer
			bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_Actor.Frame_Offset, dataRegister));
			// Get animation address in A3
			bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_Actor.Animation_Offset, AddressRegisters.A3));
			bytes.AddRange(M68K.SUB(Sizes.L, AddressRegisters.A3, 0, dataRegister));
			bytes.AddRange(M68K.LS(Directions.R, Sizes.L, 4, dataRegister));
		}
	}
}
