/*
 * Lays out several fixed-size binary records as classes whose fields are the value objects from
 * BlitzType.cs, each paired with a constant byte offset from the record's start. FromByteArray and
 * ToByteArray visit the fields in ascending offset order and add the caller's base offset to each
 * constant. They leave the byte work to each field's own methods, and nested records such as S and
 * VarData are handled the same way from their own base. Offsets are packed with no implicit
 * alignment, and SizeOf is where the last field ends.
 */
using System;
using System.Collections.Generic;

namespace CaldaZa
{
    /// <summary>
    /// The Shared section of actor_t
    /// </summary>
    public class Scorpion_ActorShared : BlitzType
    {
        /// <summary>
        /// Offsets count from the start of this record. The four 32-bit signed fields come first
        /// and fill bytes 0 to 15.
        /// </summary>
        public const int X_Offset = 0;
        public BlitzQuick X;

        public const int Y_Offset = 4;
        public BlitzQuick Y;

        public const int XSpeed_Offset = 8;
        public BlitzQuick XSpeed;

        public const int YSpeed_Offset = 12;
        public BlitzQuick YSpeed;

        /// <summary>
        /// From here the fields are two bytes wide, so offsets step by 2 until Rotation, a
        /// four-byte signed value at 24.
        /// </summary>
        public const int Z_Offset = 16;
        public BlitzWord Z;

        /// <summary>
        /// This Animation is a two-byte field at 18. Scorpion_Actor has its own, separate four-byte
        /// Animation at 72.
        /// </summary>
        public const int Animation_Offset = 18;
        public BlitzWord Animation;

        public const int LookDir_Offset = 20;
        public BlitzWord LookDir;

        public const int ActorType_Offset = 22;

        /// <summary>
        /// Actually a pointer to a location in ActorData array
        /// Equal to the SpawnerID if generated from EventSpawner
        /// </summary>
        public BlitzWord ActorType;

        public const int Rotation_Offset = 24;
        public BlitzQuick Rotation;

        /// <summary>
        /// VarData is a nested 18-byte record (Scorpion_VarData.SizeOf) created here and spanning
        /// bytes 28 to 45, so the next field starts at 28 + 18 = 46.
        /// </summary>
        public const int VarData_Offset = 28;
        public Scorpion_VarData VarData = new Scorpion_VarData();

        /// <summary>
        /// Four single-byte fields fill bytes 46 to 49, which puts RenderMode at offset 50.
        /// </summary>
        public const int IsOnPlatform_Offset = 46;
        public BlitzByte IsOnPlatform;

        public const int IsMoving_Offset = 47;
        public BlitzByte IsMoving;

        public const int ShrinkX_Offset = 48;
        public BlitzByte ShrinkX;

        public const int ShrinkY_Offset = 49;
        public BlitzByte ShrinkY;

        public const int RenderMode_Offset = 50;
        public BlitzWord RenderMode;

        public const int FrameDelay_Offset = 52;
        public BlitzWord FrameDelay;

        public const int AttackDelay_Offset = 54;
        public BlitzWord AttackDelay;

        public const int UniqueID_Offset = 56;
        public BlitzWord UniqueID;

        public const int SpawnerID_Offset = 58;
        public BlitzWord SpawnerID;

        /// <summary>
        /// This two-byte Frame at 60 is distinct from the four-byte Frame at 80 in Scorpion_Actor.
        /// </summary>
        public const int Frame_Offset = 60;
        public BlitzWord Frame;

        public const int Node_Offset = 62;
        public BlitzWord Node;

        public const int Yield_Offset = 64;
        public BlitzWord Yield;

        /// <summary>
        /// Yield starts at 64 and its 2 bytes end at 66. Scorpion_Actor places its own fields from
        /// offset 66, so this value and that layout must change together.
        /// </summary>
        public const int SizeOf = 66;

        /// <summary>
        /// Each field is read at offset plus its constant, so offset 0 reads a record from the
        /// start of the list and offset 66 reads one packed right after it. If the list is shorter
        /// than offset + 66, a field reader throws partway through, and the fields read before it
        /// keep their new values.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            // X is at offset 0, so the base offset is passed unchanged.
            X.FromByteArray(array, offset);
            Y.FromByteArray(array, Y_Offset + offset);
            XSpeed.FromByteArray(array, XSpeed_Offset + offset);
            YSpeed.FromByteArray(array, YSpeed_Offset + offset);
            Z.FromByteArray(array, Z_Offset + offset);
            Animation.FromByteArray(array, Animation_Offset + offset);
            LookDir.FromByteArray(array, LookDir_Offset + offset);
            ActorType.FromByteArray(array, ActorType_Offset + offset);
            Rotation.FromByteArray(array, Rotation_Offset + offset);
            // The nested record adds its own field offsets on top of 28 + offset.
            VarData.FromByteArray(array, VarData_Offset + offset);
            IsOnPlatform.FromByteArray(array, IsOnPlatform_Offset + offset);
            IsMoving.FromByteArray(array, IsMoving_Offset + offset);
            ShrinkX.FromByteArray(array, ShrinkX_Offset + offset);
            ShrinkY.FromByteArray(array, ShrinkY_Offset + offset);
            RenderMode.FromByteArray(array, RenderMode_Offset + offset);
            FrameDelay.FromByteArray(array, FrameDelay_Offset + offset);
            AttackDelay.FromByteArray(array, AttackDelay_Offset + offset);
            UniqueID.FromByteArray(array, UniqueID_Offset + offset);
            SpawnerID.FromByteArray(array, SpawnerID_Offset + offset);
            Frame.FromByteArray(array, Frame_Offset + offset);
            Node.FromByteArray(array, Node_Offset + offset);
            Yield.FromByteArray(array, Yield_Offset + offset);
        }

        /// <summary>
        /// Writes in the same ascending order as the reader. A value writer appends when its
        /// position equals the list length, so calling this on an empty list with offset 0 builds
        /// all 66 bytes in sequence. A list that is already long enough is overwritten in place.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            X.ToByteArray(array, offset);
            Y.ToByteArray(array, Y_Offset + offset);
            XSpeed.ToByteArray(array, XSpeed_Offset + offset);
            YSpeed.ToByteArray(array, YSpeed_Offset + offset);
            Z.ToByteArray(array, Z_Offset + offset);
            Animation.ToByteArray(array, Animation_Offset + offset);
            LookDir.ToByteArray(array, LookDir_Offset + offset);
            ActorType.ToByteArray(array, ActorType_Offset + offset);
            Rotation.ToByteArray(array, Rotation_Offset + offset);
            // Bytes 28 to 45 are written through the nested record before the single-byte fields
            // continue the sequence at 46.
            VarData.ToByteArray(array, VarData_Offset + offset);
            IsOnPlatform.ToByteArray(array, IsOnPlatform_Offset + offset);
            IsMoving.ToByteArray(array, IsMoving_Offset + offset);
            ShrinkX.ToByteArray(array, ShrinkX_Offset + offset);
            ShrinkY.ToByteArray(array, ShrinkY_Offset + offset);
            RenderMode.ToByteArray(array, RenderMode_Offset + offset);
            FrameDelay.ToByteArray(array, FrameDelay_Offset + offset);
            AttackDelay.ToByteArray(array, AttackDelay_Offset + offset);
            UniqueID.ToByteArray(array, UniqueID_Offset + offset);
            SpawnerID.ToByteArray(array, SpawnerID_Offset + offset);
            Frame.ToByteArray(array, Frame_Offset + offset);
            Node.ToByteArray(array, Node_Offset + offset);
            Yield.ToByteArray(array, Yield_Offset + offset);
        }
    }

    /// <summary>
    /// A 132-byte record: S fills bytes 0 to 65, and the remaining fields run from 66 to 131.
    /// </summary>
    public class Scorpion_Actor : BlitzType
    {
        public const int S_Offset = 0;
        /// <summary>
        /// The nested shared section is created here, and both methods read or write it first, at
        /// the record's base offset.
        /// </summary>
        public Scorpion_ActorShared S = new Scorpion_ActorShared();

        /// <summary>
        /// SortOrder starts exactly at Scorpion_ActorShared.SizeOf, so resizing that record shifts
        /// every offset from here on.
        /// </summary>
        public const int SortOrder_Offset = 66;
        public BlitzWord SortOrder;

        /// <summary>
        /// Four-byte unsigned fields fill bytes 68 to 83, following the two-byte SortOrder.
        /// </summary>
        public const int ActorData_Offset = 68;
        public BlitzLong ActorData;

        public const int Animation_Offset = 72;
        public BlitzLong Animation;

        public const int NextAnimation_Offset = 76;
        public BlitzLong NextAnimation;

        public const int Frame_Offset = 80;
        public BlitzLong Frame;

        public const int SpecialMoveX_Offset = 84;
        public BlitzQuick SpecialMoveX;

        public const int SpecialMoveY_Offset = 88;
        public BlitzQuick SpecialMoveY;

        public const int YieldTo_Offset = 92;
        public BlitzLong YieldTo;

        public const int PushX_Offset = 96;
        public BlitzQuick PushX;

        public const int PushY_Offset = 100;
        public BlitzQuick PushY;

        /// <summary>
        /// Two one-byte counters at 104 and 105 put the next four-byte field at 106, so not every
        /// four-byte field here sits on a multiple of four.
        /// </summary>
        public const int PushXCounter_Offset = 104;
        public BlitzByte PushXCounter;

        public const int PushYCounter_Offset = 105;
        public BlitzByte PushYCounter;

        public const int ParentPointer_Offset = 106;
        public BlitzLong ParentPointer;

        public const int Control_Offset = 110;
        public BlitzLong Control;

        public const int UpdateHandler_Offset = 114;
        public BlitzLong UpdateHandler;

        public const int RenderHandler_Offset = 118;
        public BlitzLong RenderHandler;

        /// <summary>
        /// Six consecutive single-byte fields fill bytes 122 to 127, which brings MoveHandler back
        /// to a multiple of four at 128.
        /// </summary>
        public const int IsOnMovingPlatform_Offset = 122;
        public BlitzByte IsOnMovingPlatform;

        public const int EventID_Offset = 123;
        public BlitzByte EventID;

        /// <summary>
        /// Padding is a single one-byte field at 124 and is read and written like the others.
        /// </summary>
        public const int Padding_Offset = 124;
        public BlitzByte Padding;

        public const int DrawEntry_Offset = 125;
        public BlitzByte DrawEntry;

        public const int MoveBlock_Offset = 126;
        public BlitzByte MoveBlock;

        public const int OneShotAnimation_Offset = 127;
        public BlitzByte OneShotAnimation;

        public const int MoveHandler_Offset = 128;
        public BlitzLong MoveHandler;

        /// <summary>
        /// MoveHandler starts at 128, and its 4 bytes end at 132.
        /// </summary>
        public const int SizeOf = 132;

        /// <summary>
        /// Reads S first, then each later field at its offset. For a record stored at list index
        /// 132, SortOrder is read from 132 + 66 = 198 and MoveHandler from 132 + 128 = 260.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            S.FromByteArray(array, offset);
            SortOrder.FromByteArray(array, SortOrder_Offset + offset);
            ActorData.FromByteArray(array, ActorData_Offset + offset);
            Animation.FromByteArray(array, Animation_Offset + offset);
            NextAnimation.FromByteArray(array, NextAnimation_Offset + offset);
            Frame.FromByteArray(array, Frame_Offset + offset);
            SpecialMoveX.FromByteArray(array, SpecialMoveX_Offset + offset);
            SpecialMoveY.FromByteArray(array, SpecialMoveY_Offset + offset);
            YieldTo.FromByteArray(array, YieldTo_Offset + offset);
            PushX.FromByteArray(array, PushX_Offset + offset);
            PushY.FromByteArray(array, PushY_Offset + offset);
            PushXCounter.FromByteArray(array, PushXCounter_Offset + offset);
            PushYCounter.FromByteArray(array, PushYCounter_Offset + offset);
            ParentPointer.FromByteArray(array, ParentPointer_Offset + offset);
            Control.FromByteArray(array, Control_Offset + offset);
            UpdateHandler.FromByteArray(array, UpdateHandler_Offset + offset);
            RenderHandler.FromByteArray(array, RenderHandler_Offset + offset);
            IsOnMovingPlatform.FromByteArray(array, IsOnMovingPlatform_Offset + offset);
            EventID.FromByteArray(array, EventID_Offset + offset);
            Padding.FromByteArray(array, Padding_Offset + offset);
            DrawEntry.FromByteArray(array, DrawEntry_Offset + offset);
            MoveBlock.FromByteArray(array, MoveBlock_Offset + offset);
            OneShotAnimation.FromByteArray(array, OneShotAnimation_Offset + offset);
            MoveHandler.FromByteArray(array, MoveHandler_Offset + offset);
        }

        /// <summary>
        /// Uses the same order as the reader. Writing S first and then ascending offsets lets the
        /// value writers' append behavior produce one contiguous 132-byte block when the list ends
        /// at offset.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            S.ToByteArray(array, offset);
            SortOrder.ToByteArray(array, SortOrder_Offset + offset);
            ActorData.ToByteArray(array, ActorData_Offset + offset);
            Animation.ToByteArray(array, Animation_Offset + offset);
            NextAnimation.ToByteArray(array, NextAnimation_Offset + offset);
            Frame.ToByteArray(array, Frame_Offset + offset);
            SpecialMoveX.ToByteArray(array, SpecialMoveX_Offset + offset);
            SpecialMoveY.ToByteArray(array, SpecialMoveY_Offset + offset);
            YieldTo.ToByteArray(array, YieldTo_Offset + offset);
            PushX.ToByteArray(array, PushX_Offset + offset);
            PushY.ToByteArray(array, PushY_Offset + offset);
            PushXCounter.ToByteArray(array, PushXCounter_Offset + offset);
            PushYCounter.ToByteArray(array, PushYCounter_Offset + offset);
            ParentPointer.ToByteArray(array, ParentPointer_Offset + offset);
            Control.ToByteArray(array, Control_Offset + offset);
            UpdateHandler.ToByteArray(array, UpdateHandler_Offset + offset);
            RenderHandler.ToByteArray(array, RenderHandler_Offset + offset);
            IsOnMovingPlatform.ToByteArray(array, IsOnMovingPlatform_Offset + offset);
            EventID.ToByteArray(array, EventID_Offset + offset);
            Padding.ToByteArray(array, Padding_Offset + offset);
            DrawEntry.ToByteArray(array, DrawEntry_Offset + offset);
            MoveBlock.ToByteArray(array, MoveBlock_Offset + offset);
            OneShotAnimation.ToByteArray(array, OneShotAnimation_Offset + offset);
            MoveHandler.ToByteArray(array, MoveHandler_Offset + offset);
        }
    }

    /// <summary>
    ///Defines an event.
    /// </summary>
    public class Scorpion_Event : BlitzType
    {
        /// <summary>
        /// Two one-byte fields at 0 and 1 place the four 32-bit fields at 2, 6, 10 and 14, which
        /// are even offsets but not multiples of four.
        /// </summary>
        public const int Pushout_Offset = 0;
        public BlitzByte Pushout;

        public const int OnceOnlyId_Offset = 1;
        public BlitzByte OnceOnlyId;

        public const int OnEnter_Offset = 2;
        public BlitzLong OnEnter;

        public const int OnInteract_Offset = 6;
        public BlitzLong OnInteract;

        public const int OnStay_Offset = 10;
        public BlitzLong OnStay;

        public const int OnExit_Offset = 14;
        public BlitzLong OnExit;

        public const int X_Offset = 18;
        public BlitzWord X;

        public const int Y_Offset = 20;
        public BlitzWord Y;

        public const int Width_Offset = 22;
        public BlitzWord Width;

        public const int Height_Offset = 24;
        public BlitzWord Height;

        public const int VariableAddress_Offset = 26;
        public BlitzWord VariableAddress;

        public const int EventTag_Offset = 28;
        public BlitzWord EventTag;

        /// <summary>
        /// Two separate one-byte slots at 30 and 31 bring the record to 32 bytes; they are read and
        /// written like any other field.
        /// </summary>
        public BlitzByte[] Padding = new BlitzByte[2];
        public const int Padding_Offset = 30;

        /// <summary>
        /// EventTag ends at 30, and the two padding bytes end at 32.
        /// </summary>
        public const int SizeOf = 32;

        /// <summary>
        /// Reads the two single-byte fields, the four 32-bit fields, the six two-byte fields and
        /// then both padding slots, matching the offset order.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            Pushout.FromByteArray(array, offset);
            OnceOnlyId.FromByteArray(array, OnceOnlyId_Offset + offset);
            OnEnter.FromByteArray(array, OnEnter_Offset + offset);
            OnInteract.FromByteArray(array, OnInteract_Offset + offset);
            OnStay.FromByteArray(array, OnStay_Offset + offset);
            OnExit.FromByteArray(array, OnExit_Offset + offset);
            X.FromByteArray(array, X_Offset + offset);
            Y.FromByteArray(array, Y_Offset + offset);
            Width.FromByteArray(array, Width_Offset + offset);
            Height.FromByteArray(array, Height_Offset + offset);
            VariableAddress.FromByteArray(array, VariableAddress_Offset + offset);
            EventTag.FromByteArray(array, EventTag_Offset + offset);
            // Both array elements share one offset constant, so the second slot is addressed as
            // Padding_Offset + 1, which is 31.
            Padding[0].FromByteArray(array, Padding_Offset + offset);
            Padding[1].FromByteArray(array, Padding_Offset + 1 + offset);
        }

        /// <summary>
        /// Writes in the same order as the reader. On an empty list with offset 0, this appends all
        /// 32 bytes, padding included.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            Pushout.ToByteArray(array, offset);
            OnceOnlyId.ToByteArray(array, OnceOnlyId_Offset + offset);
            OnEnter.ToByteArray(array, OnEnter_Offset + offset);
            OnInteract.ToByteArray(array, OnInteract_Offset + offset);
            OnStay.ToByteArray(array, OnStay_Offset + offset);
            OnExit.ToByteArray(array, OnExit_Offset + offset);
            X.ToByteArray(array, X_Offset + offset);
            Y.ToByteArray(array, Y_Offset + offset);
            Width.ToByteArray(array, Width_Offset + offset);
            Height.ToByteArray(array, Height_Offset + offset);
            VariableAddress.ToByteArray(array, VariableAddress_Offset + offset);
            EventTag.ToByteArray(array, EventTag_Offset + offset);
            Padding[0].ToByteArray(array, Padding_Offset + offset);
            Padding[1].ToByteArray(array, Padding_Offset + 1 + offset);
        }
    }

    /// <summary>
    /// Five two-byte fields occupy bytes 0 to 9 and two single-byte slots occupy 10 and 11, giving
    /// 12 bytes in all.
    /// </summary>
    public class Scorpion_CameraBounds : BlitzType
    {
        public const int XMin_Offset = 0;
        public BlitzWord XMin;

        public const int YMin_Offset = 2;
        public BlitzWord YMin;

        public const int XMax_Offset = 4;
        public BlitzWord XMax;

        public const int YMax_Offset = 6;
        public BlitzWord YMax;

        public const int VariableAddress_Offset = 8;
        public BlitzWord VariableAddress;

        public const int Padding_Offset = 10;
        public BlitzByte[] Padding = new BlitzByte[2];

        public const int SizeOf = 12;

        /// <summary>
        /// Each field is read at offset plus its constant, and the padding slots at 10 and 11
        /// complete the 12 bytes.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            XMin.FromByteArray(array, offset);
            YMin.FromByteArray(array, YMin_Offset + offset);
            XMax.FromByteArray(array, XMax_Offset + offset);
            YMax.FromByteArray(array, YMax_Offset + offset);
            VariableAddress.FromByteArray(array, VariableAddress_Offset + offset);
            Padding[0].FromByteArray(array, Padding_Offset + offset);
            Padding[1].FromByteArray(array, Padding_Offset + 1 + offset);
        }

        /// <summary>
        /// Writes in the reader's order, so the 12 bytes come out contiguous when appended.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            XMin.ToByteArray(array, offset);
            YMin.ToByteArray(array, YMin_Offset + offset);
            XMax.ToByteArray(array, XMax_Offset + offset);
            YMax.ToByteArray(array, YMax_Offset + offset);
            VariableAddress.ToByteArray(array, VariableAddress_Offset + offset);
            Padding[0].ToByteArray(array, Padding_Offset + offset);
            Padding[1].ToByteArray(array, Padding_Offset + 1 + offset);
        }
    }

    /// <summary>
    /// Three two-byte fields at 0, 2 and 4 are followed by two single-byte slots, 8 bytes in total.
    /// </summary>
    public class Scorpion_Project_Teleporter : BlitzType
    {
        public const int LevelID_Offset = 0;
        public BlitzWord LevelID;

        public const int X_Offset = 2;
        public BlitzWord X;

        public const int Y_Offset = 4;
        public BlitzWord Y;

        public const int Padding_Offset = 6;
        public BlitzByte[] Padding = new BlitzByte[2];


        public const int SizeOf = 8;

        /// <summary>
        /// Uses lowercase byte, which is the same type as Byte in the other records, so the
        /// interface is implemented the same way.
        /// </summary>
        public void FromByteArray(IList<byte> array, int offset)
        {
            LevelID.FromByteArray(array, offset);
            X.FromByteArray(array, X_Offset + offset);
            Y.FromByteArray(array, Y_Offset + offset);
            Padding[0].FromByteArray(array, Padding_Offset + offset);
            Padding[1].FromByteArray(array, Padding_Offset + 1 + offset);
        }

        /// <summary>
        /// Mirrors the reader: LevelID, X and Y, then the two padding slots at offset + 6 and
        /// offset + 7.
        /// </summary>
        public void ToByteArray(IList<byte> array, int offset)
        {
            LevelID.ToByteArray(array, offset);
            X.ToByteArray(array, X_Offset + offset);
            Y.ToByteArray(array, Y_Offset + offset);
            Padding[0].ToByteArray(array, Padding_Offset + offset);
            Padding[1].ToByteArray(array, Padding_Offset + 1 + offset);
        }
    }

    /// <summary>
    /// Five two-byte fields are followed by one 32-bit value at 10, giving 14 bytes with no
    /// trailing slots. The next record in a packed list therefore starts at offset + 14.
    /// </summary>
    public class Scorpion_CollisionData : BlitzType
    {
        public const int Left_Offset = 0;
        public BlitzWord Left;
        public const int Up_Offset = 2;
        public BlitzWord Up;

        public const int Right_Offset = 4;
        public BlitzWord Right;

        public const int Down_Offset = 6;
        public BlitzWord Down;

        public const int MaxDown_Offset = 8;
        public BlitzWord MaxDown;

        public const int Actor_Offset = 10;
        public BlitzLong Actor;

        public const int SizeOf = 14;

        /// <summary>
        /// Reads the five two-byte fields, then the four-byte value at offset + 10.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            Left.FromByteArray(array, offset);
            Up.FromByteArray(array, Up_Offset + offset);
            Right.FromByteArray(array, Right_Offset + offset);
            Down.FromByteArray(array, Down_Offset + offset);
            MaxDown.FromByteArray(array, MaxDown_Offset + offset);
            Actor.FromByteArray(array, Actor_Offset + offset);
        }

        /// <summary>
        /// Mirrors the reader; the four-byte value is written last, at offset + 10 through offset +
        /// 13.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            Left.ToByteArray(array, offset);
            Up.ToByteArray(array, Up_Offset + offset);
            Right.ToByteArray(array, Right_Offset + offset);
            Down.ToByteArray(array, Down_Offset + offset);
            MaxDown.ToByteArray(array, MaxDown_Offset + offset);
            Actor.ToByteArray(array, Actor_Offset + offset);
        }

    }

    /// <summary>
    /// Nine two-byte fields sit back to back for 18 bytes. This record is embedded in
    /// Scorpion_ActorShared at 28 and in Scorpion_ActorSpawnData at 2, so changing its size moves
    /// the later offsets in both.
    /// </summary>
    public class Scorpion_VarData : BlitzType
    {
        public const int Var1_Offset = 0;
        public BlitzWord Var1;

        public const int Var2_Offset = 2;
        public BlitzWord Var2;

        public const int Var3_Offset = 4;
        public BlitzWord Var3;

        public const int Var4_Offset = 6;
        public BlitzWord Var4;

        public const int Var5_Offset = 8;
        public BlitzWord Var5;

        public const int Var6_Offset = 10;
        public BlitzWord Var6;

        public const int Controller_Offset = 12;
        public BlitzWord Controller;

        public const int OriginX_Offset = 14;
        public BlitzWord OriginX;

        public const int OriginY_Offset = 16;
        public BlitzWord OriginY;

        public const int SizeOf = 18;

        /// <summary>
        /// Reads the nine fields in order. At a base of 28 inside Scorpion_ActorShared, OriginY is
        /// read from 28 + 16 = 44, which is the last two bytes of that span.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            Var1.FromByteArray(array, offset);
            Var2.FromByteArray(array, Var2_Offset + offset);
            Var3.FromByteArray(array, Var3_Offset + offset);
            Var4.FromByteArray(array, Var4_Offset + offset);
            Var5.FromByteArray(array, Var5_Offset + offset);
            Var6.FromByteArray(array, Var6_Offset + offset);
            Controller.FromByteArray(array, Controller_Offset + offset);
            OriginX.FromByteArray(array, OriginX_Offset + offset);
            OriginY.FromByteArray(array, OriginY_Offset + offset);
        }

        /// <summary>
        /// Writes the nine fields in order; inside Scorpion_ActorShared they land at bytes 28 to
        /// 45.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            Var1.ToByteArray(array, offset);
            Var2.ToByteArray(array, Var2_Offset + offset);
            Var3.ToByteArray(array, Var3_Offset + offset);
            Var4.ToByteArray(array, Var4_Offset + offset);
            Var5.ToByteArray(array, Var5_Offset + offset);
            Var6.ToByteArray(array, Var6_Offset + offset);
            Controller.ToByteArray(array, Controller_Offset + offset);
            OriginX.ToByteArray(array, OriginX_Offset + offset);
            OriginY.ToByteArray(array, OriginY_Offset + offset);
        }
    }

    /// <summary>
    /// Reference: eventspawner_t and mapactorspawn_t
    /// </summary>
    public class Scorpion_ActorSpawnData : BlitzType
    {
        public const int ActorType_Offset = 0;
        public BlitzWord ActorType;

        /// <summary>
        /// A nested 18-byte record spanning bytes 2 to 19, so RespawnMode follows at 2 + 18 = 20.
        /// </summary>
        public const int VarData_Offset = 2;
        public Scorpion_VarData VarData = new Scorpion_VarData();

        public const int RespawnMode_Offset = 20;
        public BlitzWord RespawnMode;

        /// <summary>
        /// Yield at 22 (two bytes) and YieldTo at 24 (four bytes) end the record.
        /// </summary>
        public const int Yield_Offset = 22;
        public BlitzWord Yield;

        public const int YieldTo_Offset = 24;
        public BlitzLong YieldTo;

        /// <summary>
        /// YieldTo starts at 24, and its 4 bytes end at 28.
        /// </summary>
        public const int SizeOf = 28;

        /// <summary>
        /// Reads in ascending order, with VarData resolving its own fields relative to offset + 2.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            ActorType.FromByteArray(array, offset);
            VarData.FromByteArray(array, VarData_Offset + offset);
            RespawnMode.FromByteArray(array, RespawnMode_Offset + offset);
            Yield.FromByteArray(array, Yield_Offset + offset);
            YieldTo.FromByteArray(array, YieldTo_Offset + offset);
        }

        /// <summary>
        /// Mirrors the reader's order, so on an empty list with offset 0 the 28 bytes are appended
        /// in sequence.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            ActorType.ToByteArray(array, offset);
            VarData.ToByteArray(array, VarData_Offset + offset);
            RespawnMode.ToByteArray(array, RespawnMode_Offset + offset);
            Yield.ToByteArray(array, Yield_Offset + offset);
            YieldTo.ToByteArray(array, YieldTo_Offset + offset);
        }
    }
}
