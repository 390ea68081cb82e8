/*
 * Compiles a yield. The emitted code evaluates the frame count into D0 and loads A3 from the long
 * at A1 + YieldEntity. It then stores the count as a word at the yield offset and PC as a long at
 * the yield-to offset. GetLength and GetBytes share SafeSerialize, so the measured length matches
 * the emitted bytes.
 */
using M68K_CSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.VM
{
    public class VM_Command_Yield : VM_Command
    {
        private string Destination;
        private MathOpExpression Frames;
        internal int PC;
        private int YieldEntity = -1;

        public override int GetLength
        {
            get
            {
                return SafeSerialize(true).Count;
            }
        }

        public VM_Command_Yield(string codeblockName, int codeblockLine, string entity, string frames, string destination, DebugDatabase DebugInfo)
        {
            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
            Frames = MathOpExpression.Parse(frames, null, null);

            if (entity == null)
            {
                // Slots in A1's table are longs, so the index is multiplied by 4. With no entity,
                // the slot just past the last entity type is used; for example, 5 types give 20.
                YieldEntity = Functions.EntityTypes.Count() * 4;
            }
            else
            {
                YieldEntity = Array.IndexOf(Functions.EntityTypes, entity) * 4;
            }

            var debugText = "Yield on " + entity + " timer to ";

            if (destination != null)
            {
                Destination = destination;
                debugText += destination;
            }
            else
            {
                debugText += " next line";
            }

            DebugInfo.AddLine(
                codeblockName,
                codeblockLine,
                Compiler.Compiler_Base.Instance.VM_Offset,
                debugText
                );
        }

        public override void GetBytes(List<byte> output)
        {
            output.AddRange(SafeSerialize(false));
        }

        private List<byte> SafeSerialize(bool GettingFileSize)
        {
            var result = new List<byte>();

            // The label lookup runs only when emitting. The length pass skips it, so it does not
            // throw for a label with no offset yet and writes the current PC instead.
            if (Destination != null && !GettingFileSize)
            {
                PC = VM_Label.TryGetOffset(Destination, "Yield in code");
            }
            
            Frames.Serialize(result, DataRegisters.D0);

            result.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, YieldEntity, AddressRegisters.A3));
            result.AddRange(M68K.MOVE(Sizes.W, DataRegisters.D0, AddressRegisters.A3, CaldaZa.Scorpion_ActorShared.Yield_Offset));
            result.AddRange(M68K.MOVEConstant(Sizes.L, PC, AddressRegisters.A3, CaldaZa.Scorpion_Actor.YieldTo_Offset));
            //Don't write final RTS as that happens outside this command

            return result;
        }
    }
}
