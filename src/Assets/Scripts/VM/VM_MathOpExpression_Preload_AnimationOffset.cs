using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;
using System.Linq;
using static Assets.Scripts.VM.MathOpExpression;

namespace Assets.Scripts.VM
{
	/// <summary>
	/// Warning: this is a divide by 16 operator (LSR 4) and requires a 4 byte b output
	/// </summary>
	public class MathOpExpression_Preload_AnimationOffset : MathOpExpression_Preload_Actor
	{
		public MathOpExpression_Preload_AnimationOffset(int entity, int offset) : base(entity, offset, ExpansionModes.Word) { }

		/// <summary>
		/// Yields (actor animation pointer - project animation base) &gt;&gt; 4 as a word. For
		/// example, 0x140 bytes past the base gives 0x14.
		/// </summary>
		public override void Serialize(List<byte> bytes, DataRegisters dataRegisters, bool fractionAllowed, out ExpansionModes expansionMode)
		{
			expansionMode = ExpansionModes.Word;
			// Find entity
			bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));
			// Get animation data
			bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_Actor.Animation_Offset, dataRegisters));
			// Subtract from animation base
			bytes.AddRange(M68K.SUB(Sizes.L, AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_ProjectAnimations, dataRegisters));
			// translation of bytes into frames
			bytes.AddRange(M68K.LS(Directions.R, Sizes.L, 4, dataRegisters));
		}
	}
}
