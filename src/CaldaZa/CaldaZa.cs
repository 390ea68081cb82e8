/*
 * Gathers numeric constants used across the program, plus the BlitzType byte-serialization
 * contract. Most constants come in prefixed groups that are either plain codes (drivers, collision
 * kinds, code keywords, crunch types) or bit numbers (panel mask bits, tile bits, animation and
 * jump flags). Several groups repeat the numbers of enums in Scorpion.Entities, so changing a
 * value on one side means changing it on the other.
 */
using System.Collections.Generic;

namespace CaldaZa
{
    public static class BlitzConstants
    {
        public const int YResMax = 256;

        /// <summary>
        /// Same numbers as the MDSoundDrivers enum: NoDriver 0, MDSDRV 1, XGM 2, Pico 3.
        /// </summary>
        public const int Driver_NA = 0;
        public const int Driver_MDSDRV = 1;
        public const int Driver_XGM = 2;
        public const int Driver_Pico = 3;

        public const int PanelSlot_Main = 0;
        public const int PanelSlot_Top = 1;
        public const int PanelSlot_Bottom = 2;
        public const int PanelSlot_Parallax_MD = 3;

        /// <summary>
        /// The PanelSlot values stop at 3, but these run from 0 to 13 with no gaps. Read as bit
        /// numbers, Debug (8) stands for the mask 1 &lt;&lt; 8 = 256, and all fourteen fit in 16
        /// bits.
        /// </summary>
        public const int PanelMaskBit_Main = 0;
        public const int PanelMaskBit_Top = 1;
        public const int PanelMaskBit_Bottom = 2;
        public const int PanelMaskBit_Talkpad = 3;
        public const int PanelMaskBit_Quit = 4;
        public const int PanelMaskBit_Execute = 5;
        public const int PanelMaskBit_Dialogue = 6;
        public const int PanelMaskBit_Choice = 7;
        public const int PanelMaskBit_Debug = 8;
        public const int PanelMaskBit_Parallax = 9;
        public const int PanelMaskBit_MDWindow = 10;
        public const int PanelMaskBit_MDPlaneA = 11;
        public const int PanelMaskBit_MDPlaneB = 12;
        public const int PanelMaskBit_Special = 13;

        /// <summary>
        /// Each value equals its counterpart in the CollisionTypes enum, from BlockNoStop -8 up to
        /// SpecialOld -1, which that enum names special_stayonplatform.
        /// </summary>
        public const int CollType_BlockNoStop = -8;
        public const int CollType_Block = -7;
        public const int CollType_None = -6;
        public const int CollType_Bounce = -5;
        public const int CollType_Destroy = -4;
        public const int CollType_ExpireTimer = -3;
        public const int CollType_Reflect = -2;
        public const int CollType_SpecialOld = -1;

        /// <summary>
        /// Bit numbers 3 and 6 have no name in this group.
        /// </summary>
        public const int TileBit_B_IsSolid = 0;
        public const int TileBit_B_IsPlatform = 1;
        public const int TileBit_B_AIBlock = 2;
        public const int TileBit_B_HasAnim = 4;
        public const int TileBit_B_HasForeground = 5;
        public const int TileBit_B_HasBlock = 7; //only used for tool

        /// <summary>
        /// Bits 15 and 14 are the top two bits of a 16-bit word, 0x8000 and 0x4000 as masks.
        /// </summary>
        public const int EncodedAddress_IsLong = 15;
        public const int EncodedAddress_IsWord = 14;

        public const int SELECTASNEW_SELF = 0;
        public const int SELECTASNEW_PARENT = 1;

        //Codeblock keywords
        public const int CODE_END = 0;
        /// <summary>
        /// END is 0 and LINEBREAK is 10, the ASCII line-feed code. The remaining keywords then run
        /// consecutively from 20 to 26.
        /// </summary>
        public const int CODE_LINEBREAK = 10;
        public const int CODE_WAIT = 20; //deprecated, do not use
        public const int CODE_XPOS = 21;
        public const int CODE_YPOS = 22;
        public const int CODE_COL = 23;
        public const int CODE_ROW = 24;
        public const int CODE_PALLINE = 25;
        public const int CODE_PRIORITY = 26;

        //Override types
        public const int OverrideType_String = 0;
        /// <summary>
        /// Each number is one higher than the matching ExpansionModes value (Byte 0, Word 1, Long
        /// 2, Fraction 3) because 0 is taken by String.
        /// </summary>
        public const int OverrideType_Byte = 1;
        public const int OverrideType_Word = 2;
        public const int OverrideType_Long = 3;
        public const int OverrideType_Fraction = 4;

        //One shot animation data
        public const int OneShotAnimation_Off = 0;
        /// <summary>
        /// On, Loop and Flip are distinct powers of two, so they can be OR'd without overlap, for
        /// example On | Flip = 5. Off is 0, the absence of all three.
        /// </summary>
        public const int OneShotAnimation_On = 1;
        public const int OneShotAnimation_Loop = 2;
        public const int OneShotAnimation_Flip = 4;

        public const int BlockFlag_ReplaceTileProperties = 0;
        public const int BlockFlag_FastBlit = 1;

        public const int MaxTileAnimations = 32;

        /// <summary>
        /// These offsets are spaced 4 bytes apart from 32 to 52, leaving room for one 32-bit value
        /// per slot. PC sits at 32, just ahead of PCStart at 36.
        /// </summary>
        public const int Offset_PCStart = 36;
        public const int Offset_PC = 32;
        public const int Offset_ProjectAnimations = 40;

        /// <summary>
        /// The pointer at 44 is stored immediately before the call stack region that starts at 48.
        /// </summary>
        public const int Offset_CallStackPointer = 44;
        public const int Offset_CallStackStart = 48;

        public const int Offset_CameraFollowTarget = 52;

        public const int MaxVarSize = 4096;

        //Project Data Addresses
        public const int ProjectData_Base = 0;
        public const int ProjectData_Collisions = 1;

        //Crunch type
        public const int CrunchType_NA = 0;
        /// <summary>
        /// Same numbers as the CrunchMode enum: NoCrunch 0, Implode 1, ZX0 2.
        /// </summary>
        public const int CrunchType_IMP = 1;
        public const int CrunchType_ZX0 = 2;

        //BlockMap to BlockDefs Mode
        public const int TileMode_Dynamic = 0; //chooses between OnePlane or TwoPlane
        public const int TileMode_OnePlane = 1; //always 1-plane (warns if more tiles are required)
        public const int TileMode_TwoPlane = 2; //always 2-plane (warns if less than 1024 tiles are required)


        //Frame animation flag bits
        public const int AnimFlag_PreventMovement = 0;
        public const int AnimFlag_PreventCollision = 1;
        public const int AnimFlag_HideChildren = 2;
        public const int AnimFlag_PreventAttack = 3;
        public const int AnimFlag_AutoFlipLeft = 4;
        public const int AnimFlag_AutoFlipRight = 5;
        public const int AnimFlag_PreventJump = 6;

        //Frame override type bits (nibble 3)
        public const int JumpType_JumpIfHeld = 15;
        /// <summary>
        /// Bits 15 down to 12 form the mask 0xF000; counting nibbles from 0 at the low end, that is
        /// nibble 3.
        /// </summary>
        public const int JumpType_JumpFallThrough = 14;
        public const int JumpType_NoDeceleration = 13;
        public const int JumpType_NoJumpHeightControl = 12;

        //Frame override type bits (nibble 2)
        public const int AttackType_Auto = 15;
        public const int AttackType_LockMovement = 14;

        //Copper Display Types
        public const int CopperType_RainbowOCS = 0;
        /// <summary>
        /// Value 1 has no copper type. Null takes 7, and the horizon types follow at 8 and 9.
        /// </summary>
        public const int CopperType_SpriteParallax = 2;
        public const int CopperType_SpriteParallax_Slice = 3;
        public const int CopperType_SpriteParallax_SingleSlice = 4;
        public const int CopperType_CloudParallax = 5;
        public const int CopperType_CloudParallax_Slice = 6;
        public const int CopperType_Null = 7;

        public const int CopperType_Horizon = 8;
        public const int CopperType_Horizon_Slice = 9;
    }

    /// <summary>
    /// Implementers write their bytes into a shared list and read them back from it. ToByteArray
    /// may omit the offset and start at 0, but FromByteArray must always be given one.
    /// </summary>
    public interface BlitzType
    {
        void ToByteArray(IList<byte> array, int offset = 0);
        void FromByteArray(IList<byte> array, int offset);
    }
}
