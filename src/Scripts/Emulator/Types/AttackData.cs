/*
 * Maps a packed 88-byte record onto typed fields. FromByteArray decodes each field from the list,
 * counting from offset, and ToByteArray encodes the same fields back to the same positions. Each
 * position is offset plus a fixed distance: some distances are named _Offset constants and some
 * are literals in the array runs. The two methods must agree entry for entry, or a read followed
 * by a write will scramble the record.
 */
using System.Collections.Generic;


namespace CaldaZa
{
	/// <summary>
	/// The layout is packed with no padding. Nine 2-byte slots for O fill bytes 0–17 and nine
	/// 4-byte slots for Anims fill bytes 18–53, then words and longs follow back to back up to
	/// SizeOf.
	/// </summary>
	public class Scorpion_AttackData : BlitzType
	{
		/// <summary>
		/// Fixed at nine entries, and both methods index 0 through 8 directly. Changing the length
		/// needs matching edits to the unrolled calls and to every offset after the array.
		/// </summary>
		public Scorpion_VectorInt[] O = new Scorpion_VectorInt[9];
		public BlitzLong[] Anims = new BlitzLong[9];
		public BlitzWord Delay;
		public BlitzWord Projectile;
		public BlitzWord ASound;
		public BlitzWord JumpSound;
		public BlitzLong Divert;
		public BlitzLong PatternData;
		public BlitzWord PatternCount;
		public BlitzLong MeleeByPlayerDivert;
		public BlitzLong MeleeAgainstPlayerDivert;
		public BlitzLong MeleeByProjectileDivert;
		public BlitzLong MeleeAgainstProjectileDivert;

		public const int O_Offset = 0;
		/// <summary>
		/// Anims begins where the nine 2-byte O slots end: 9 × 2 = 18. Each later Anims element
		/// adds 4, so Anims[8] sits at 18 + 8 × 4 = 50 and ends at 54, which is Delay_Offset.
		/// </summary>
		public const int Anims_Offset = 18;
		public const int Delay_Offset = 54;
		public const int Projectile_Offset = 56;
		public const int ASound_Offset = 58;
		public const int JumpSound_Offset = 60;
		public const int Divert_Offset = 62;
		public const int PatternData_Offset = 66;
		public const int PatternCount_Offset = 70;
		public const int MeleeByPlayerDivert_Offset = 72;
		public const int MeleeAgainstPlayerDivert_Offset = 76;
		public const int MeleeByProjectileDivert_Offset = 80;
		public const int MeleeAgainstProjectileDivert_Offset = 84;
		/// <summary>
		/// MeleeAgainstProjectileDivert starts at 84 and takes 4 bytes, which gives 88. Callers
		/// must provide at least offset + SizeOf bytes.
		/// </summary>
		public const int SizeOf = 88;

		/// <summary>
		/// Reads every field from array. The literals in the two unrolled runs must match the
		/// constants above, since Anims[0] uses Anims_Offset while Anims[1] to Anims[8] use the
		/// hard-coded 22 through 50.
		/// </summary>
		public void FromByteArray(IList<byte> array, int offset)
		{
			O[0].FromByteArray(array, offset);
			O[1].FromByteArray(array, 2 + offset);
			O[2].FromByteArray(array, 4 + offset);
			O[3].FromByteArray(array, 6 + offset);
			O[4].FromByteArray(array, 8 + offset);
			O[5].FromByteArray(array, 10 + offset);
			O[6].FromByteArray(array, 12 + offset);
			O[7].FromByteArray(array, 14 + offset);
			O[8].FromByteArray(array, 16 + offset);
			Anims[0].FromByteArray(array, Anims_Offset + offset);
			Anims[1].FromByteArray(array, 22 + offset);
			Anims[2].FromByteArray(array, 26 + offset);
			Anims[3].FromByteArray(array, 30 + offset);
			Anims[4].FromByteArray(array, 34 + offset);
			Anims[5].FromByteArray(array, 38 + offset);
			Anims[6].FromByteArray(array, 42 + offset);
			Anims[7].FromByteArray(array, 46 + offset);
			Anims[8].FromByteArray(array, 50 + offset);
			Delay.FromByteArray(array, Delay_Offset + offset);
			Projectile.FromByteArray(array, Projectile_Offset + offset);
			ASound.FromByteArray(array, ASound_Offset + offset);
			JumpSound.FromByteArray(array, JumpSound_Offset + offset);
			Divert.FromByteArray(array, Divert_Offset + offset);
			PatternData.FromByteArray(array, PatternData_Offset + offset);
			PatternCount.FromByteArray(array, PatternCount_Offset + offset);
			MeleeByPlayerDivert.FromByteArray(array, MeleeByPlayerDivert_Offset + offset);
			MeleeAgainstPlayerDivert.FromByteArray(array, MeleeAgainstPlayerDivert_Offset + offset);
			MeleeByProjectileDivert.FromByteArray(array, MeleeByProjectileDivert_Offset + offset);
			MeleeAgainstProjectileDivert.FromByteArray(array, MeleeAgainstProjectileDivert_Offset + offset);
		}

		/// <summary>
		/// Mirrors FromByteArray with identical positions and writes the record into the list in
		/// place. Any change to a position must be made in both methods.
		/// </summary>
		public void ToByteArray(IList<byte> array, int offset)
		{
			O[0].ToByteArray(array, offset);
			O[1].ToByteArray(array, 2 + offset);
			O[2].ToByteArray(array, 4 + offset);
			O[3].ToByteArray(array, 6 + offset);
			O[4].ToByteArray(array, 8 + offset);
			O[5].ToByteArray(array, 10 + offset);
			O[6].ToByteArray(array, 12 + offset);
			O[7].ToByteArray(array, 14 + offset);
			O[8].ToByteArray(array, 16 + offset);
			Anims[0].ToByteArray(array, Anims_Offset + offset);
			Anims[1].ToByteArray(array, 22 + offset);
			Anims[2].ToByteArray(array, 26 + offset);
			Anims[3].ToByteArray(array, 30 + offset);
			Anims[4].ToByteArray(array, 34 + offset);
			Anims[5].ToByteArray(array, 38 + offset);
			Anims[6].ToByteArray(array, 42 + offset);
			Anims[7].ToByteArray(array, 46 + offset);
			Anims[8].ToByteArray(array, 50 + offset);
			Delay.ToByteArray(array, Delay_Offset + offset);
			Projectile.ToByteArray(array, Projectile_Offset + offset);
			ASound.ToByteArray(array, ASound_Offset + offset);
			JumpSound.ToByteArray(array, JumpSound_Offset + offset);
			Divert.ToByteArray(array, Divert_Offset + offset);
			PatternData.ToByteArray(array, PatternData_Offset + offset);
			PatternCount.ToByteArray(array, PatternCount_Offset + offset);
			MeleeByPlayerDivert.ToByteArray(array, MeleeByPlayerDivert_Offset + offset);
			MeleeAgainstPlayerDivert.ToByteArray(array, MeleeAgainstPlayerDivert_Offset + offset);
			MeleeByProjectileDivert.ToByteArray(array, MeleeByProjectileDivert_Offset + offset);
			MeleeAgainstProjectileDivert.ToByteArray(array, MeleeAgainstProjectileDivert_Offset + offset);
		}
	}
}
