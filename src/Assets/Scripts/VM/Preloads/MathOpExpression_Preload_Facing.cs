/*
 * Emits 68k code that loads an actor field as a word and collapses it to -1, 0 or 1 from bit
 * tests. Forward branches are emitted with zero displacement and their positions remembered.
 * PatchBcc then fixes each one once the code it must reach has been emitted.
 */
using M68K_CSharp;

using Scorpion.Entities;

using System.Collections.Generic;

namespace Assets.Scripts.VM.Preloads
{
    class MathOpExpression_Preload_Facing : MathOpExpression_Preload_Base
    {
        public readonly MathOpExpression_Preload_Actor BasePreload;
        public readonly int NegativeMask;
        public readonly int NeutralMask;

        public MathOpExpression_Preload_Facing(int entity, int offset,
            int negativeMask, int neutralMask)
        {
            NegativeMask = negativeMask;
            NeutralMask = neutralMask;

            //Always treat as words
            BasePreload = new MathOpExpression_Preload_Actor(entity, offset, ExpansionModes.Word);
        }

        public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
        {
            // expansionMode comes from the base preload, which is built in word mode and always
            // called with fractions off.
            BasePreload.Serialize(bytes, dataRegister, false, out expansionMode);

            // If the first test (BTST with 3) finds a set bit, the result is 1. Otherwise a set
            // NeutralMask bit gives 0, then a set NegativeMask bit gives -1, and anything else
            // gives 1. BEQ branches when the tested bit is clear.
            bytes.AddRange(M68K.BTST(3, dataRegister));
            var nonZeroIndex = bytes.Count;
            bytes.AddRange(M68K.B(ConditionCodes.NotEqual, 0, false));

            bytes.AddRange(M68K.BTSTConstant(dataRegister, NeutralMask));
            var zeroIndex = bytes.Count;
            bytes.AddRange(M68K.B(ConditionCodes.Equal, 0, false));

            //Neutral path
            bytes.AddRange(M68K.MOVEConstant(Sizes.W, 0, dataRegister));
            var bottomIndex = bytes.Count;
            bytes.AddRange(M68K.B(ConditionCodes.True, 0, false));

            //Patch branch from earlier
            M68K.PatchBcc(bytes, zeroIndex);
            bytes.AddRange(M68K.BTSTConstant(dataRegister, NegativeMask));
            var oneIndex = bytes.Count;
            bytes.AddRange(M68K.B(ConditionCodes.Equal, 0, false));

            //Negative path
            bytes.AddRange(M68K.MOVEConstant(Sizes.W, -1, dataRegister));
            var secondBottomPatch = bytes.Count;
            bytes.AddRange(M68K.B(ConditionCodes.True, 0, false));

            // A clear NegativeMask bit lands on the positive path, the same place the first branch
            // reaches.
            M68K.PatchBcc(bytes, oneIndex);
            //Positive path
            M68K.PatchBcc(bytes, nonZeroIndex);
            bytes.AddRange(M68K.MOVEConstant(Sizes.W, 1, dataRegister));
            //Patch bottoms
            M68K.PatchBcc(bytes, bottomIndex);
            M68K.PatchBcc(bytes, secondBottomPatch);
        }
    }
}
