/*
 * Emits four fixed instructions that push an address onto the VM call stack whose pointer is the
 * long at A1 + Offset_CallStackPointer. PEA puts the address on A7, it is popped into the slot A3
 * points at, and the stored pointer then advances by 4.
 */
using System.Collections.Generic;

using M68K_CSharp;

namespace Assets.Scripts.VM
{
    public class VM_Command_Tunnel : VM_Command
    {
        /// <summary>
        /// Must equal the number of bytes GetBytes emits, since GetLength reports it without
        /// serializing.
        /// </summary>
        public const int LENGTH = 14;

        public VM_Command_Tunnel()
        {
            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
        }

        public override int GetLength
        {
            get
            {
                return LENGTH;
            }
        }

        public override void GetBytes(List<byte> output)
        {
            output.AddRange(M68K.PEA(18));
            output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_CallStackPointer, AddressRegisters.A3));
            output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A7, MoveModes.An_Plus, AddressRegisters.A3, MoveModes.An_In));
            output.AddRange(M68K.ADDQ(Sizes.L, 4, AddressRegisters.A1, CaldaZa.BlitzConstants.Offset_CallStackPointer));
        }
    }
}
