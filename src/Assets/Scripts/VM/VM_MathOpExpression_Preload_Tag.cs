/*
 * Emits 68000 code that loads an entity field into a data register. The entity's pointer is read
 * from the long table at A1, DataType picks which further pointers to follow in A3, and the field
 * at Offset is read at the expansion size that is reported back to the caller.
 */
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;
using static Assets.Scripts.VM.MathOpExpression;

namespace Assets.Scripts.VM
{
	internal class MathOpExpression_Preload_Tag : MathOpExpression_Preload_Actor
	{
		internal enum DataTypes {Generic, VarData, ControlData, AnimationData }

		DataTypes DataType;

		public MathOpExpression_Preload_Tag(int entity, DataTypes dataType, int offset, ExpansionModes expansionMode) : base(entity, offset, expansionMode) { DataType = dataType; }

		public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
		{
			// Table entries are longs, so entity 5 is read from 20(A1).
			bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));

			switch (DataType)
			{
				case DataTypes.Generic:
					bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_Actor.ActorData_Offset, AddressRegisters.A3));
					break;
				// VarData sits behind the actor data block, so this case takes two hops where
				// Generic takes one.
				case DataTypes.VarData:
					bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_Actor.ActorData_Offset, AddressRegisters.A3));
					bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_ActorData.VarData_Offset, AddressRegisters.A3));
					break;
				case DataTypes.AnimationData:
					bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_Actor.Animation_Offset, AddressRegisters.A3));
					break;
				case DataTypes.ControlData:
					bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, CaldaZa.Scorpion_Actor.Control_Offset, AddressRegisters.A3));
					break;
			}

			// When fractions are not allowed, a Fraction field is read as a word, and the out
			// value reports that narrower size.
			if (!fractionAllowed && ExpansionMode == ExpansionModes.Fraction)
				expansionMode = ExpansionModes.Word;
			else
				expansionMode = ExpansionMode;

			// Get salient information like position/velocity
			bytes.AddRange(M68K.MOVE(Functions.ToSize(expansionMode), AddressRegisters.A3, Offset, dataRegister));
		}
	}
}
