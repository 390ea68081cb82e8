/*
 * Maps a packed 52-byte record onto typed fields. FromByteArray fills them from the list starting
 * at offset, and ToByteArray writes them back to the same positions. Six words come first, then
 * eight BlitzQuick values 4 bytes apart, then four more words. The first five positions are
 * literals in both methods while the rest use the _Offset constants, so edits to the layout must
 * touch both forms.
 */
using System.Collections.Generic;


namespace CaldaZa
{
	/// <summary>
	/// The order in the bytes matches the declaration order, with no gaps between fields.
	/// </summary>
	public class Control_Pointer : BlitzType
	{
		public BlitzWord X;
		public BlitzWord Y;
		public BlitzWord Fire;
		public BlitzWord Jump;
		public BlitzWord JumpControls;
		public BlitzWord AttackControls;
		public BlitzQuick BoostLeft;
		public BlitzQuick BoostRight;
		public BlitzQuick BoostUp;
		public BlitzQuick BoostDown;
		public BlitzQuick BoostLeftAccel;
		public BlitzQuick BoostRightAccel;
		public BlitzQuick BoostUpAccel;
		public BlitzQuick BoostDownAccel;
		public BlitzWord MouseScreenX;
		public BlitzWord MouseScreenY;
		public BlitzWord ButtonState;
		public BlitzWord ButtonHitState;

		public const int X_Offset = 0;
		public const int Y_Offset = 2;
		public const int Fire_Offset = 4;
		public const int Jump_Offset = 6;
		public const int JumpControls_Offset = 8;
		public const int AttackControls_Offset = 10;
		/// <summary>
		/// The Boost fields are spaced 4 bytes apart, so BoostDownAccel, the eighth, starts at 12 +
		/// 7 × 4 = 40 and ends at 44, where MouseScreenX begins.
		/// </summary>
		public const int BoostLeft_Offset = 12;
		public const int BoostRight_Offset = 16;
		public const int BoostUp_Offset = 20;
		public const int BoostDown_Offset = 24;
		public const int BoostLeftAccel_Offset = 28;
		public const int BoostRightAccel_Offset = 32;
		public const int BoostUpAccel_Offset = 36;
		public const int BoostDownAccel_Offset = 40;
		public const int MouseScreenX_Offset = 44;
		public const int MouseScreenY_Offset = 46;
		public const int ButtonState_Offset = 48;
		public const int ButtonHitState_Offset = 50;
		/// <summary>
		/// ButtonHitState at 50 plus 2 bytes gives 52.
		/// </summary>
		public const int SizeOf = 52;

		/// <summary>
		/// Reads all eighteen fields. The caller must supply at least offset + SizeOf bytes.
		/// </summary>
		public void FromByteArray(IList<byte> array, int offset)
		{
			X.FromByteArray(array, offset);
			Y.FromByteArray(array, 2 + offset);
			Fire.FromByteArray(array, 4 + offset);
			Jump.FromByteArray(array, 6 + offset);
			JumpControls.FromByteArray(array, 8 + offset);
			AttackControls.FromByteArray(array, AttackControls_Offset + offset);
			BoostLeft.FromByteArray(array, BoostLeft_Offset + offset);
			BoostRight.FromByteArray(array, BoostRight_Offset + offset);
			BoostUp.FromByteArray(array, BoostUp_Offset + offset);
			BoostDown.FromByteArray(array, BoostDown_Offset + offset);
			BoostLeftAccel.FromByteArray(array, BoostLeftAccel_Offset + offset);
			BoostRightAccel.FromByteArray(array, BoostRightAccel_Offset + offset);
			BoostUpAccel.FromByteArray(array, BoostUpAccel_Offset + offset);
			BoostDownAccel.FromByteArray(array, BoostDownAccel_Offset + offset);
			MouseScreenX.FromByteArray(array, MouseScreenX_Offset + offset);
			MouseScreenY.FromByteArray(array, MouseScreenY_Offset + offset);
			ButtonState.FromByteArray(array, ButtonState_Offset + offset);
			ButtonHitState.FromByteArray(array, ButtonHitState_Offset + offset);
		}

		/// <summary>
		/// Writes all eighteen fields in place, at the positions FromByteArray reads from.
		/// </summary>
		public void ToByteArray(IList<byte> array, int offset)
		{
			X.ToByteArray(array, offset);
			Y.ToByteArray(array, 2 + offset);
			Fire.ToByteArray(array, 4 + offset);
			Jump.ToByteArray(array, 6 + offset);
			JumpControls.ToByteArray(array, 8 + offset);
			AttackControls.ToByteArray(array, AttackControls_Offset + offset);
			BoostLeft.ToByteArray(array, BoostLeft_Offset + offset);
			BoostRight.ToByteArray(array, BoostRight_Offset + offset);
			BoostUp.ToByteArray(array, BoostUp_Offset + offset);
			BoostDown.ToByteArray(array, BoostDown_Offset + offset);
			BoostLeftAccel.ToByteArray(array, BoostLeftAccel_Offset + offset);
			BoostRightAccel.ToByteArray(array, BoostRightAccel_Offset + offset);
			BoostUpAccel.ToByteArray(array, BoostUpAccel_Offset + offset);
			BoostDownAccel.ToByteArray(array, BoostDownAccel_Offset + offset);
			MouseScreenX.ToByteArray(array, MouseScreenX_Offset + offset);
			MouseScreenY.ToByteArray(array, MouseScreenY_Offset + offset);
			ButtonState.ToByteArray(array, ButtonState_Offset + offset);
			ButtonHitState.ToByteArray(array, ButtonHitState_Offset + offset);
		}
	}
}
