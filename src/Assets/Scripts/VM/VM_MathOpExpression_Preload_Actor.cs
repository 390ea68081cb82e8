using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;
using static Assets.Scripts.VM.MathOpExpression;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Loads a section of an actor relevant to a specific actor knowable at compile time
	/// $ACTOR.POSX etc
	/// </summary>
	public class MathOpExpression_Preload_Actor : MathOpExpression_Preload_Base
	{
		public int EntityId;
		public int Offset;
		protected ExpansionModes ExpansionMode;

		public MathOpExpression_Preload_Actor(int entity, int offset, ExpansionModes expansionMode)
		{
			EntityId = entity;
			Offset = offset;
			ExpansionMode = expansionMode;
		}

		/// <summary>
		/// EntityId indexes 4-byte entries from A1 into A3. For example, entity 5 reads offset 20.
		/// Offset is then relative to A3.
		/// </summary>
		public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
		{
			// When fractions aren't allowed, Fraction is read as Word. The chosen mode is returned
			// to the caller and also sets the move size.
			if (!fractionAllowed && ExpansionMode == ExpansionModes.Fraction)
				expansionMode = ExpansionModes.Word;
			else
				expansionMode = ExpansionMode;

			// Find entity
			bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));
			// Get salient information like position/velocity
			bytes.AddRange(M68K.MOVE(Functions.ToSize(expansionMode), AddressRegisters.A3, Offset, dataRegister));
		}
	}
}
