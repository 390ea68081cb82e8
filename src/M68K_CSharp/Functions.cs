using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace M68K_CSharp
{
    /// <summary>
    /// Assembles 68k Assembly in C# format
    /// </summary>
    public static class M68K
    {
        #region Helper functions
        public static byte[] NOP()
        {
            // Every encoder returns its bytes high byte first, so the output can be appended
            // straight into a 68k code stream.
            return new byte[] { 0x4E, 0x71 };
        }
        public static byte[] RTS()
        {
            return new byte[] { 0x4E, 0x75 };
        }

        /// <summary>
        /// Adds opModeSource's data value to the dataRegisters contained value
        /// </summary>
        public static byte[] ADD(Sizes size, AddressRegisters addressRegisters, int offset, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Add, (byte)size, addressRegisters, offset, dataRegister);
        }

        /// <summary>
        /// Adds opModeSource's data value to the dataRegisters contained value
        /// </summary>
        public static byte[] ADD(Sizes size, int fromDataAddress, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Add, (byte)size, 0x01, 0x7, (byte)dataRegister, AddLong(fromDataAddress));
        }

        /// <summary>
        /// Adds source value to the destination value
        /// </summary>
        public static byte[] ADD(Sizes size, DataRegisters source, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Add, (byte)size, source, dataRegister);
        }

        /// <summary>
        /// Adds source value to the destination address
        /// </summary>
        public static byte[] ADD(Sizes size, DataRegisters source, AddressRegisters destination)
        {
            return GeneralOp(GeneralOpModes.Add, (byte)size, source, destination);
        }

        /// <summary>
        /// Adds the constant value to the datavalue
        /// </summary>
        public static byte[] ADDConstant(Sizes size, int value, DataRegisters dataRegister)
        {
            // A zero add emits nothing, so callers get an empty array and must not assume every
            // call produces an instruction.
            if (value == 0)
                return new byte[] { };
            // Values 1 to 8 fit the quick form. ADDQ masks 8 down to 0, which the quick encoding
            // reads as 8. Negative values and values above 8 take the immediate form.
            if (value > 0 && value < 9)
                return ADDQ(size, value, dataRegister);
            return GeneralOp(GeneralOpModes.Add, (byte)size, value, dataRegister);
        }

        /// <summary>
        /// Adds the constant value to the datavalue, quickly
        /// </summary>
        public static byte[] ADDQ(Sizes size, int value, DataRegisters dataRegister)
        {
            // In the quick layout the register sits in bits 0-2 and the count in bits 9-11. Only
            // the low three bits of value survive, so 9 would encode the same as 1.
            return GeneralOp(GeneralOpModes.AddQ, (byte)size, (byte)dataRegister, 0x00, (byte)(value & 0x07), null);
        }

        /// <summary>
        /// Adds the constant value to the datavalue, quickly
        /// </summary>
        public static byte[] ADDQ(Sizes size, int value, AddressRegisters addressRegister, int offset)
        {
            // Mode 0x05 addresses memory at the register plus a 16-bit offset, and that offset
            // word follows the opcode.
            return GeneralOp(GeneralOpModes.AddQ, (byte)size, (byte)addressRegister, 0x05, (byte)(value & 0x07), AddWord(offset));
        }

        /// <summary>
        /// and's the opModeSource and dataRegisters
        /// </summary>
        public static byte[] AND(Sizes size, AddressRegisters addressRegisters, int offset, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.And, (byte)size, addressRegisters, offset, dataRegister);
        }

        /// <summary>
        /// and's the opModeSource and dataRegisters
        /// </summary>
        public static byte[] AND(Sizes size, int fromDataAddress, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.And, (byte)size, 0x01, 0x7, (byte)dataRegister, AddLong(fromDataAddress));
        }

        /// <summary>
        /// and's the opModeSource and dataRegisters
        /// </summary>
        public static byte[] AND(Sizes size, DataRegisters source, DataRegisters destination)
        {
            return GeneralOp(GeneralOpModes.And, (byte)size, source, destination);
        }

        /// <summary>
        /// and's the data register with a constant value
        /// </summary>
        internal static byte[] ANDConstant(Sizes size, int value, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.And, (byte)size, value, dataRegister);
        }

        /// <summary>
        /// Builds an immediate-form opcode on a data register (mode bits 3-5 left at zero),
        /// followed by the constant. The constant is a long only for Sizes.L and a word otherwise,
        /// including byte size.
        /// </summary>
        private static byte[] Immediate(GeneralOpModes opMode, Sizes size, int value, int destination)
        {
            var bits = new BitArray(16);
            
            // 0xA spread over seven bits from bit 8 sets bits 9 and 11 and clears bits 8, 10 and
            // 12-14.
            if (opMode == GeneralOpModes.Eor)
                SetBits(bits, 0xA, 8, 7);
            
            SetBits(bits, (byte)size, 6, 2);
            SetBits(bits, (byte)destination, 0, 3);
            
            var list = BitsToBytes(bits);
            
            if (size == Sizes.L)
                list.AddLong(value);
            else
                list.AddWord(value);

            return list.ToArray();
        }

        /// <summary>
        /// Arithmetically shifts the data in this register by the amount
        /// </summary>
        public static byte[] AS(Directions direction, Sizes size, int amount, DataRegisters dataRegister)
        {
            byte sizeOp = (byte)size;
            // Left shifts add 0b100 to the size, which sets bit 8 of the opcode. Right shifts
            // leave it clear.
            if (direction == Directions.L)
                sizeOp += 0b100;
            // The count lands in bits 9-11 and only its low three bits are kept, so an amount of 8
            // encodes as 0.
            return GeneralOp(GeneralOpModes.AS, sizeOp, (byte)dataRegister, 0x00, (byte)amount, null);
        }

        /// <summary>
        /// Arithmetically shifts the source to the destination
        /// </summary>
        public static byte[] AS(Directions direction, Sizes size, DataRegisters source, DataRegisters destination)
        {
            byte sizeOp = (byte)size;
            if (direction == Directions.L)
                sizeOp += 0b100;
            // Mode 0x4 sets bit 5, which makes bits 9-11 name a register that holds the count
            // instead of a literal count.
            return GeneralOp(GeneralOpModes.AS, sizeOp, (byte)destination, 0x4, (byte)source, null);
        }

        /// <summary>
        /// Bcc Branches based on a condition code, written as a word
        /// </summary>
        internal static byte[] B(ConditionCodes conditionCode, int destinationOffset, bool ignoreError = false)
        {
            destinationOffset -= 2; //offset is from the beginning of the next instruction, and we want it from the end of this one

            // With ignoreError set, an out-of-range offset is not rejected. ToWord then keeps only
            // its low 16 bits.
            if (!ignoreError)
            {
                if (destinationOffset > 0x7FFF || destinationOffset < -0x8000)
                    throw new Exception("Bcc range too large");
            }
            var bits = new BitArray(16);

            // The low byte of the opcode stays zero, which is what makes a full word displacement
            // follow. The result is therefore always four bytes.
            SetBits(bits, (byte)conditionCode, 8, 4);
            SetBits(bits, (byte)GeneralOpModes.Bcc, 12, 4);

            var list = BitsToBytes(bits);
            list.AddRange(ToWord(destinationOffset));

            return list.ToArray();
        }

        /// <summary>
        /// checks if the bits are at the bitregister and writes it to the destination
        /// </summary>
        public static byte[] BTST(DataRegisters bitRegister, DataRegisters dataRegister)
        {
            // Dynamic form: bit 8 is set and the register holding the bit number goes in bits
            // 9-11. It emits no extension word.
            var bits = new BitArray(16);
            bits[8] = true;
            SetBits(bits, (byte)dataRegister, 0, 3);
            SetBits(bits, 0b000, 3, 3);
            SetBits(bits, (byte)bitRegister, 9, 3);

            var list = BitsToBytes(bits);

            return list.ToArray();
        }

        /// <summary>
        /// Checks if the bit numbers are at the dataRegister
        /// </summary>
        public static byte[] BTST(int bitNumberStatic, DataRegisters dataRegister)
        {
            var bits = new BitArray(16);
            // Static form: bit 11 is set and the bit number follows as a word.
            bits[11] = true;
            SetBits(bits, (byte)dataRegister, 0, 3);
            SetBits(bits, 0b000, 3, 3);

            var list = BitsToBytes(bits);
            list.AddWord(bitNumberStatic);

            return list.ToArray();
        }

        /// <summary>
        /// BTST's a constant
        /// </summary>
        internal static byte[] BTSTConstant(DataRegisters bitRegister, int constant)
        {
            // Only the upper bound is checked. Negative constants pass and are written as a 16-bit
            // word.
            if (constant > byte.MaxValue)
                throw new Exception("Too large for BTST constant");
            
            var bits = new BitArray(16);
            bits[8] = true;
            // Mode 0b111 with the ConstData register selects an immediate operand, which is the
            // word appended below.
            SetBits(bits, (byte)MiscRegisters.ConstData, 0, 3);
            SetBits(bits, 0b111, 3, 3);
            SetBits(bits, (byte)bitRegister, 9, 3);

            var sections = new List<byte>();
            sections.AddRange(BitsToBytes(bits));

            sections.AddWord(constant);

            return sections.ToArray();
        }

        /// <summary>
        /// Clears the dataRegister 
        /// </summary>
        public static byte[] CLR(Sizes size, DataRegisters dataRegisters)
        {
            var bits = new BitArray(16);
            // Bits 14 and 9 form the fixed pattern. The size takes bits 6-7 and mode 0 targets the
            // data register directly.
            bits[14] = true;
            bits[9] = true;
            SetBits(bits, (byte)dataRegisters, 0, 3);
            SetBits(bits, 0b000, 3, 3);
            SetBits(bits, (byte)size, 6, 2);

            var list = BitsToBytes(bits);

            return list.ToArray();
        }

        /// <summary>
        /// CMP's the data in the two registers
        /// </summary>
        public static byte[] CMP(Sizes size, DataRegisters source, DataRegisters destination)
        {
            return GeneralOp(GeneralOpModes.Cmp, (byte)size, source, destination);
        }

        /// <summary>
        /// CMP's the memory address with the data in the destination
        /// </summary>
        public static byte[] CMP(Sizes size, AddressRegisters source, int sourceOffset, DataRegisters destination)
        {
            return GeneralOp(GeneralOpModes.Cmp, (byte)size, source, sourceOffset, destination);
        }

        /// <summary>
        /// Divs 32bits of data, and writes remainder and quotient to the respective registers
        /// </summary>
        public static byte[] DIVS(AddressRegisters addressRegisters, int offset, DataRegisters destination)
        {
            if ((offset & 1) == 1)
                throw new Exception("DIVS not supported by byte offset");
            return GeneralOp(GeneralOpModes.Divs, 0x7, addressRegisters, offset, destination);
        }

        /// <summary>
        /// Divs 32bits of data, and writes remainder and quotient to the respective registers
        /// </summary>
        public static byte[] DIVS(DataRegisters source, DataRegisters destination)
        {
            return GeneralOp(GeneralOpModes.Divs, 0x7, source, destination);
        }

        /// <summary>
        /// Divs 32bits by the value
        /// </summary>
        internal static byte[] DIVS(int value, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Divs, 0x7, value, dataRegister);
        }

        /// <summary>
        /// Extends the data register from a word to a long or a byte to a word
        /// </summary>
        public static byte[] EXT(Sizes size, DataRegisters dataRegisters)
        {
            var bits = new BitArray(16);
            bits[14] = true;
            bits[11] = true;
            bits[7] = true;
            // Bit 6 is set only for Sizes.L, so any other size encodes the word form.
            bits[6] = size == Sizes.L;
            SetBits(bits, (byte)dataRegisters, 0, 3);
            
            var list = BitsToBytes(bits);

            return list.ToArray();
        }

        /// <summary>
        /// Jumps to the fixed address
        /// </summary>
        public static byte[] JMP(int toAddress)
        {
            // Absolute jump: mode 0b111 with register 0b001 means a 32-bit address follows the
            // opcode.
            var bits = new BitArray(16);
            SetBits(bits, (byte)GeneralOpModes.Jmp, 12, 4);
            bits[11] = true;
            bits[10] = true;
            bits[9] = true;
            bits[7] = true;
            bits[6] = true;
            SetBits(bits, 0b111, 3, 3);
            SetBits(bits, 0b001, 0, 3);

            var list = new List<byte>();
            list.AddRange(BitsToBytes(bits));
            list.AddRange(ToLong(toAddress));
            return list.ToArray();
        }

        /// <summary>
        /// Jumps to the location in the address
        /// </summary>
        public static byte[] JMP(AddressRegisters toAddress)
        {
            var bits = new BitArray(16);
            SetBits(bits, (byte)GeneralOpModes.Jmp, 12, 4);
            bits[11] = true;
            bits[10] = true;
            bits[9] = true;
            bits[7] = true;
            bits[6] = true;
            // Mode 0b010 jumps to the address held in the register, so no extension word follows.
            SetBits(bits, 0b010, 3, 3);
            SetBits(bits, (byte)toAddress, 0, 3);
            return BitsToBytes(bits).ToArray();
        }

        /// <summary>
        /// Jumps to the location in the address, with an offset
        /// </summary>
        public static byte[] JMP(AddressRegisters toAddress, int toOffset)
        {
            var bits = new BitArray(16);
            SetBits(bits, (byte)GeneralOpModes.Jmp, 12, 4);
            bits[11] = true;
            bits[10] = true;
            bits[9] = true;
            bits[7] = true;
            bits[6] = true;
            SetBits(bits, 0b101, 3, 3); // only difference in code is changing these bits to 101 binary, this indicates offset instead of address only
            SetBits(bits, (byte)toAddress, 0, 3);

            var list = new List<byte>();
            list.AddRange(BitsToBytes(bits));
            list.AddRange(ToWord(toOffset));

            return list.ToArray();
        }

        /// <summary>
        /// Jumps to the subroutine at the address plus the offset
        /// </summary>
        public static byte[] JSR(AddressRegisters toAddress, int toOffset)
        {
            // It is the same pattern as JMP with an offset except that bit 6 stays clear. The
            // offset follows as a word.
            var bits = new BitArray(16);
            SetBits(bits, (byte)GeneralOpModes.Jsr, 12, 4);
            bits[11] = true;
            bits[10] = true;
            bits[9] = true;
            bits[7] = true;
            SetBits(bits, 0b101, 3, 3);
            SetBits(bits, (byte)toAddress, 0, 3);
            var list = new List<byte>();
            list.AddRange(BitsToBytes(bits));
            list.AddRange(ToWord(toOffset));

            return list.ToArray();
        }

        /// <summary>
        /// Logically shifts the data in this register by the amount
        /// </summary>
        public static byte[] LS(Directions direction, Sizes size, int amount, DataRegisters dataRegister)
        {
            byte sizeOp = (byte)size;
            if (direction == Directions.L)
                sizeOp += 0b100;
            return GeneralOp(GeneralOpModes.LS, sizeOp, (byte)dataRegister, 0x1, (byte)amount, null);
        }

        /// <summary>
        /// Move from a data register to memory
        /// </summary>
        public static byte[] MOVE(Sizes size, DataRegisters fromAddress, int toDataAddress)
        {
            // Word and long accesses need an even address on the 68k. The check runs here at
            // assembly time so the fault does not happen at run time.
            if (size != Sizes.B && (toDataAddress & 1) == 1)
                throw new Exception("Address error");
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.Dn,
                0x1, MoveModes.Data,
                AddLong(toDataAddress)
                );
        }

        /// <summary>
        /// Moves a constant to a memory address
        /// </summary>
        public static byte[] MOVE(Sizes size, int fromData, int toDataAddress)
        {
            if (size != Sizes.B)
            {
                if ((fromData & 1) == 1 || (toDataAddress & 1) == 1)
                    throw new Exception("Address error");
            }
            return MoveBase(
                size,
                (byte)MiscRegisters.ConstData, MoveModes.Data,
                0x1, MoveModes.Data,
                Add(size, fromData, Sizes.L, toDataAddress)
                );
        }

        /// <summary>
        /// Moves one data register to another
        /// </summary>
        public static byte[] MOVE(Sizes size, DataRegisters fromAddress, DataRegisters toAddress)
        {
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.Dn,
                (byte)toAddress, MoveModes.Dn);
        }

        /// <summary>
        /// Moves from a memory address to a data register
        /// </summary>
        public static byte[] MOVE(Sizes size, int fromAddress, DataRegisters toAddress)
        {
            return MoveBase(
                size,
                0x1, MoveModes.Data,
                (byte)toAddress, MoveModes.Dn,
                AddLong(fromAddress)
                );
        }

        /// <summary>
        /// Moves address to address
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, AddressRegisters toAddress)
        {
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.An,
                (byte)toAddress, MoveModes.An);
        }

        /// <summary>
        /// Moves the offset value to the data register
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, int offset, DataRegisters dataRegister)
        {
            if (size != Sizes.B && (offset & 1) == 1)
                throw new Exception("Address error");
            // This is the only overload that range-checks an offset. Elsewhere ToWord silently
            // keeps the low 16 bits.
            if (offset < -32768 || offset > 32767)
                throw new Exception("Out of bounds error");
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.D16_An,
                (byte)dataRegister, MoveModes.Dn,
                AddWord(offset)
                );
        }

        /// <summary>
        /// Moves offset value to the given location
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, int offset, int toDataAddress)
        {
            if (size != Sizes.B)
            {
                if ((offset & 1) == 1 || (toDataAddress & 1) == 1)
                    throw new Exception("Address error");
            }
            // Extension words must follow operand order, source before destination: the word
            // offset first, then the long address.
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.D16_An,
                0x1, MoveModes.Data,
                AddWord(offset).AddLong(toDataAddress)
                );
        }

        /// <summary>
        /// Moves the value from one register to another with modes
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, MoveModes fromMode, AddressRegisters toAddress, int toOffset)
        {
            if (size != Sizes.B && (toOffset & 1) == 1)
                throw new Exception("Address error");
            return MoveBase(
                size,
                (byte)fromAddress, fromMode,
                (byte)toAddress, MoveModes.D16_An,
                AddWord(toOffset)
                );
        }

        /// <summary>
        /// Moves the value from one register to another with modes
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, MoveModes fromMode, AddressRegisters toAddress, MoveModes toMode)
        {
            return MoveBase(
                size,
                (byte)fromAddress, fromMode,
                (byte)toAddress, toMode);
        }

        /// <summary>
        /// Moves the address value into the data register
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, MoveModes fromMode, DataRegisters toAddress)
        {
            return MoveBase(
                size,
                (byte)fromAddress, fromMode,
                (byte)toAddress, MoveModes.Dn);
        }

        /// <summary>
        /// Moves the data from a data register into a memory location
        /// </summary>
        public static byte[] MOVE(Sizes size, DataRegisters fromAddress, AddressRegisters toAddress, MoveModes toMode)
        {
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.Dn,
                (byte)toAddress, toMode);
        }

        /// <summary>
        /// Moves the offset from one register to another
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, int fromOffset, AddressRegisters toAddress)
        {
            if (size != Sizes.B && (fromOffset & 1) == 1)
                throw new Exception("Address error");
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.D16_An,
                (byte)toAddress, MoveModes.An,
                AddWord(fromOffset)
                );
        }

        /// <summary>
        /// Moves the offset from one register to another
        /// </summary>
        public static byte[] MOVE(Sizes size, DataRegisters dataRegister, AddressRegisters toAddress, int toOffset)
        {
            if (size != Sizes.B && (toOffset & 1) == 1)
                throw new Exception("Address error");
            return MoveBase(
                size,
                (byte)dataRegister, MoveModes.Dn,
                (byte)toAddress, MoveModes.D16_An,
                AddWord(toOffset)
                );
        }

        /// <summary>
        /// Moves a constant to an address with an offset
        /// </summary>
        public static byte[] MOVEConstant(Sizes size, int dataValue, AddressRegisters toAddress, int toOffset)
        {
            if (size != Sizes.B && (toOffset & 1) == 1)
                throw new Exception("Address error");
            // The immediate data precedes the destination offset word. The data is a long only for
            // Sizes.L.
            return MoveBase(
                size,
                (byte)MiscRegisters.ConstData, MoveModes.Data,
                (byte)toAddress, MoveModes.D16_An,
                Add(size, dataValue, Sizes.W, toOffset)
                );
        }

        /// <summary>
        /// Moves the offset from one address to another
        /// </summary>
        public static byte[] MOVE(Sizes size, AddressRegisters fromAddress, int fromOffset, AddressRegisters toAddress, int toOffset)
        {
            if (size != Sizes.B)
            {
                if ((fromOffset & 1) == 1 || (toOffset & 1) == 1)
                    throw new Exception("Address error");
            }
            return MoveBase(
                size,
                (byte)fromAddress, MoveModes.D16_An,
                (byte)toAddress, MoveModes.D16_An,
                AddWord(fromOffset, toOffset)
                );
        }

        /// <summary>
        /// Moves the data in a fixed location to the address and offset
        /// </summary>
        public static byte[] MOVE(Sizes size, int fromDataAddress, AddressRegisters toAddress, int toOffset)
        {
            if (size != Sizes.B)
            {
                if ((fromDataAddress & 1) == 1 || (toOffset & 1) == 1)
                    throw new Exception("Address error");
            }
            // The source's long address is written before the destination's word offset.
            return MoveBase(
                size,
                1, MoveModes.Data,
                (byte)toAddress, MoveModes.D16_An,
                AddLong(fromDataAddress).AddWord(toOffset)
                );
        }

        /// <summary>
        /// Moves a constant to the data register
        /// </summary>
        public static byte[] MOVEConstant(Sizes size, int value, DataRegisters dataRegister)
        {
            // Values from -128 to 127 use MOVEQ, which ignores size and writes the whole 32-bit
            // register sign-extended. For example, -1 becomes 0xFFFFFFFF even when size is B.
            if (value >= sbyte.MinValue && value <= sbyte.MaxValue)
                return MOVEQ(value, dataRegister);

            var sections = new List<byte>();
            // Anything other than Sizes.L gets a word immediate.
            if (size != Sizes.L)
                sections.AddRange(ToWord(value));
            else
                sections.AddRange(ToLong(value));
            return MoveBase(
                size,
                (byte)MiscRegisters.ConstData, MoveModes.Data,
                (byte)dataRegister, MoveModes.Dn,
                sections
                );
        }

        /// <summary>
        /// Moves the value to the data register quickly
        /// </summary>
        private static byte[] MOVEQ(int value, DataRegisters dataRegister)
        {
            // The register shifts into bits 1-3 of the first byte, so D3 gives 0x76. The cast
            // keeps the low 8 bits, so -1 becomes 0xFF.
            return new byte[] { (byte)(0x70 | ((int)dataRegister << 1)), (byte)value };
        }

        /// <summary>
        /// Signed multiples the address offset and the destination register, writes it to the destinationregister
        /// </summary>
        public static byte[] MULS(AddressRegisters addressRegisters, int offset, DataRegisters destination)
        {
            // This is a word operation, so an odd offset would be an address error.
            if ((offset & 1) == 1)
                throw new Exception("Cannot MULS on byte offset");
            // 0x7 is the fixed size field for this operation. Immediates under it are written as
            // words, because only a size of 2 gets a long.
            return GeneralOp(GeneralOpModes.Muls, 0x7, addressRegisters, offset, destination);
        }
        
        /// <summary>
        /// Muls the source and destination data
        /// </summary>
        public static byte[] MULS(DataRegisters source, DataRegisters destination)
        {
            return GeneralOp(GeneralOpModes.Muls, 0x7, (byte)source, 0x0, (byte)destination);
        }

        /// <summary>
        /// Muls the value and the dataregister
        /// </summary>
        internal static byte[] MULS(int value, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Muls, 0x7, value, dataRegister);
        }

        /// <summary>
        /// Or the dataRegister with the value
        /// </summary>
        internal static byte[] ORConstant(Sizes size, int value, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Or, (byte)size, value, dataRegister);
        }

        /// <summary>
        /// Eor the dataRegister with the value
        /// </summary>
        internal static byte[] EORConstant(Sizes size, int value, DataRegisters dataRegister)
        {
            return Immediate(GeneralOpModes.Eor, size, value, (int)dataRegister);
        }

        /// <summary>
        /// Logically Or's the addressRegister and offset with the dataRegister, Stores the result in the dataRegister.
        /// </summary>
        public static byte[] OR(Sizes size, AddressRegisters addressRegisters, int offset, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Or, (byte)size, addressRegisters, offset, dataRegister);
        }

        /// <summary>
        /// Logically Eor's the addressRegister and offset with the dataRegister, Stores the result in the dataRegister.
        /// </summary>
        public static byte[] EOR(Sizes size, AddressRegisters addressRegisters, int offset, DataRegisters dataRegister)
        {
            var result = new List<byte>();
            // The memory operand is first loaded into D7, which destroys D7's contents. If
            // dataRegister is D7, it is overwritten before the EOR runs.
            result.AddRange(MOVE(size, addressRegisters, offset, DataRegisters.D7));
            FinishEOR(size, dataRegister, result);
            return result.ToArray();
        }

        private static void FinishEOR(Sizes size, DataRegisters dataRegister, List<byte> result)
        {
            // OR-ing 0b100 sets bit 8. D7 goes in bits 9-11 as the source and dataRegister in bits
            // 0-2 receives the result.
            result.AddRange(GeneralOp(GeneralOpModes.Eor, (byte)(((byte)size) | 0b100), dataRegister, DataRegisters.D7));
        }

        /// <summary>
        /// Logically Eor's the value at fromDataAddress with the dataRegister, Stores the result in the dataRegister.
        /// </summary>
        public static byte[] EOR(Sizes size, int fromDataAddress, DataRegisters dataRegister)
        {
            var result = new List<byte>();
            result.AddRange(MOVE(size, fromDataAddress, DataRegisters.D7));
            FinishEOR(size, dataRegister, result);
            return result.ToArray();
        }

        /// <summary>
        /// Logically Or's the source with the destination, Stores the result in the destination.
        /// </summary>
        public static byte[] OR(Sizes size, DataRegisters source, DataRegisters destination)
        {
            return GeneralOp(GeneralOpModes.Or, (byte)size, source, destination);
        }

        /// <summary>
        /// Logically Eor's the source with the destination, Stores the result in the destination.
        /// </summary>
        public static byte[] EOR(Sizes size, DataRegisters source, DataRegisters destination)
        {
            // The registers are passed swapped on purpose. In this form bits 9-11 hold the source
            // and bits 0-2 the register that is written.
            return GeneralOp(GeneralOpModes.Eor, (byte)(((byte)size) | 0b100), destination, source);
        }

        /// <summary>
        /// Logically Or's the value with the destination, Stores the result in the destination.
        /// </summary>
        public static byte[] OR(Sizes size, int fromDataAddress, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Or, (byte)size, 0x01, 0x7, (byte)dataRegister, AddLong(fromDataAddress));
        }

        /// <summary>
        /// Pushes the effective address to the stack
        /// </summary>
        public static byte[] PEA(int offset)
        {
            var bits = new BitArray(16);
            bits[14] = true;
            bits[11] = true;
            bits[6] = true;
            SetBits(bits, 0b010, 0, 3);
            SetBits(bits, 0b111, 3, 3);
            var list = BitsToBytes(bits);
            list.AddRange(ToWord(offset));
            return list.ToArray();
        }

        /// <summary>
        /// Set's the bits if the given condition code is true
        /// </summary>
        public static byte[] S(ConditionCodes cc, DataRegisters dataRegister)
        {
            var bits = new BitArray(16);
            bits[14] = true;
            bits[12] = true;
            bits[7] = true;
            bits[6] = true;
            SetBits(bits, (byte)dataRegister, 0, 3);
            SetBits(bits, 0b000, 3, 3);
            SetBits(bits, (byte)cc, 8, 4);
            return BitsToBytes(bits).ToArray();
        }

        /// <summary>
        /// Logically Sub's the addressRegister and offset with the dataRegister, Stores the result in the dataRegister.
        /// </summary>
        public static byte[] SUB(Sizes size, AddressRegisters addressRegisters, int offset, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Sub, (byte)size, addressRegisters, offset, dataRegister);
        }

        /// <summary>
        /// Logically Sub's the addressRegister and offset with the dataRegister, Stores the result in the dataRegister.
        /// </summary>
        public static byte[] SUB(Sizes size, DataRegisters source, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Sub, (byte)size, source, dataRegister);
        }

        /// <summary>
        /// Logically Sub's the value at fromDataAddress with the dataRegister, Stores the result in the dataRegister.
        /// </summary>
        public static byte[] SUB(Sizes size, int fromDataAddress, DataRegisters dataRegister)
        {
            return GeneralOp(GeneralOpModes.Sub, (byte)size, 0x01, 0x7, (byte)dataRegister, AddLong(fromDataAddress));
        }

        /// <summary>
        /// Subtracts the constant from the data register
        /// </summary>
        public static byte[] SUBConstant(Sizes size, int value, DataRegisters dataRegister)
        {
            if (value == 0)
                return new byte[] { };
            if (value > 0 && value < 9)
                return SUBQ(size, value, dataRegister);
            return GeneralOp(GeneralOpModes.Sub, (byte)size, value, dataRegister);
        }

        /// <summary>
        /// Subtracts the constant from the data register, quickly
        /// </summary>
        public static byte[] SUBQ(Sizes size, int value, DataRegisters dataRegister)
        {
            // Unlike ADDQ, SUBQ sets bit 8 in addition to the size. Only the low three bits of
            // value are kept, and 8 encodes as 0.
            return GeneralOp(GeneralOpModes.SubQ, (byte)((int)size | 0b100), (byte)dataRegister, 0x00, (byte)(value & 0x07), null);
        }

        /// <summary>
        /// Subtracts the constant from the data register, quickly
        /// </summary>
        public static byte[] SUBQ(Sizes size, int value, AddressRegisters addressRegister, int toOffset)
        {
            return GeneralOp(GeneralOpModes.SubQ, (byte)((int)size | 0b100), (byte)addressRegister, 0x05, (byte)(value & 0x07), AddWord(toOffset));
        }

        /// <summary>
        /// Swap the bits of this single word data element
        /// </summary>
        public static byte[] SWAP(DataRegisters dataRegister)
        {
            // Adds the register number to the low byte. This is valid only for registers 0-7,
            // since larger values would spill into the mode bits.
            return new byte[] { 0x48, (byte)(0x40 + (int)dataRegister) };
        }
        
        /// <summary>
        /// Test the contents of a DataRegister and set the appropriate conditions codes
        /// </summary>
        public static byte[] TST(Sizes size, DataRegisters dataRegister)
        {
            // Bits 9-11 are fixed at 0b101. The register and size fill the remaining fields.
            return GeneralOp(GeneralOpModes.Tst, (byte)size, (byte)dataRegister, 0x00, 0b101);
        }

        #endregion

        #region Core functions

        /// <summary>
        /// Generates a byte array for a pair of registers
        /// </summary>
        private static byte[] GeneralOp(GeneralOpModes bitwiseMode, byte size, byte source, byte mode, byte destination, List<byte> additionalData = null)
        {
            // The word layout is: bits 0-2 register, bits 3-5 mode, bits 6-8 size or opmode, bits
            // 9-11 second register or data, bits 12-15 operation.
            BitArray bits = new BitArray(16);
            SetBits(bits, source, 0, 3);
            SetBits(bits, mode, 3, 3);
            // Three bits are copied here, so a size that carries bit 2 (as the shift and EOR
            // callers pass) sets bit 8 as well.
            SetBits(bits, size, 6, 3);
            SetBits(bits, destination, 9, 3);
            SetBits(bits, (byte)bitwiseMode, 12, 4);
            var list = BitsToBytes(bits);
            if (additionalData != null)
                list.AddRange(additionalData);
            return list.ToArray();
        }

        /// <summary>
        /// Generates a byte array for a pair of registers
        /// </summary>
        private static byte[] GeneralOp(GeneralOpModes bitwiseMode, byte size, DataRegisters source, DataRegisters destination)
        {
            return GeneralOp(bitwiseMode, size, (byte)source, 0x00, (byte)destination);
        }

        /// <summary>
        /// Generates a byte array for a pair of registers
        /// </summary>
        private static byte[] GeneralOp(GeneralOpModes bitwiseMode, byte size, DataRegisters source, AddressRegisters destination)
        {
            // A size of 2 maps to opmode 0x07. Both other sizes map to 0x03, so byte and word
            // encode identically here.
            return GeneralOp(bitwiseMode, (byte)(size == 2 ? 0x07 : 0x03), (byte)source, 0x00, (byte)destination);
        }

        /// <summary>
        /// Returns a byte array for a move from an address offset to a dataregister
        /// </summary>
        private static byte[] GeneralOp(GeneralOpModes bitwiseMode, byte size, AddressRegisters addressRegisters, int offset, DataRegisters dataRegister)
        {
            var list = new List<byte>();
            list.AddRange(GeneralOp(bitwiseMode, size, (byte)addressRegisters, 0x05, (byte)dataRegister));
            list.AddRange(ToWord(offset));
            return list.ToArray();
            
        }

        /// <summary>
        /// Returns a byte array for a move from an address offset to a dataregister
        /// </summary>
        private static byte[] GeneralOp(GeneralOpModes bitwiseMode, byte size, int value, DataRegisters dataRegister)
        {
            var list = new List<byte>();
            list.AddRange(GeneralOp(bitwiseMode, size, (byte)MiscRegisters.ConstData, 0x7, (byte)dataRegister));
            // Only a size of 2 gets a 32-bit immediate. Every other size, including the fixed 0x7
            // used by MULS and DIVS, gets a 16-bit one.
            if (size == 2)
            {
                list.AddRange(ToLong(value));
            }
            else
            {
                list.AddRange(ToWord(value));
            }
            return list.ToArray();

        }

        private static List<byte> AddLong(int offset)
        {
            var list = new List<byte>();
            list.AddRange(ToLong(offset));
            return list;
        }

        private static List<byte> AddWord(int offset)
        {
            var list = new List<byte>();
            list.AddRange(ToWord(offset));
            return list;
        }

        private static List<byte> AddWord(int v1, int v2)
        {
            var list = new List<byte>();
            list.AddRange(ToWord(v1));
            list.AddRange(ToWord(v2));
            return list;
        }

        /// <summary>
        /// Writes the two extension values in argument order, each as a long for Sizes.L and a word
        /// otherwise.
        /// </summary>
        private static List<byte> Add(Sizes s1, int v1, Sizes s2, int v2)
        {
            var list = new List<byte>();
            if (s1 == Sizes.L)
                list.AddRange(ToLong(v1));
            else
                list.AddRange(ToWord(v1));
            if (s2 == Sizes.L)
                list.AddRange(ToLong(v2));
            else
                list.AddRange(ToWord(v2));
            return list;
        }


        /// <summary>
        /// Shared code written for the two operations of move (registers and data addresses)
        /// </summary>
        private static byte[] MoveBase(Sizes size, byte sourceRegister, MoveModes sourceMode, byte destinationRegister, MoveModes destinationMode, List<byte> additionalData = null)
        {
            BitArray bits = new BitArray(16);
            SetBits(bits, sourceRegister, 0, 3);
            SetBits(bits, (byte)sourceMode, 3, 3);
            SetBits(bits, destinationRegister, 9, 3);
            SetBits(bits, (byte)destinationMode, 6, 3);

            // Move size codes in bits 12-13 do not follow the Sizes values: B is 01, W is 11 and L
            // is 10. Any other value leaves 00, and bits 14-15 always stay clear.
            switch (size)
            {
                case Sizes.B:
                    SetBits(bits, 0b01, 12, 2);
                    break;
                case Sizes.W:
                    SetBits(bits, 0b11, 12, 2);
                    break;
                case Sizes.L:
                    SetBits(bits, 0b10, 12, 2);
                    break;
            }

            var list = BitsToBytes(bits);
            if (additionalData != null)
                list.AddRange(additionalData);
            return list.ToArray();
        }

        /// <summary>
        /// Points the Bcc that starts at index source at the current end of bytes. Call it only
        /// after the branch target's code position is reached. For example, a branch at 10 with 30
        /// bytes written gets 30 - 10 - 2 = 18.
        /// </summary>
        internal static void PatchBcc(List<byte> bytes, int source)
        {
            var dest = bytes.Count;
            dest -= source;
            dest -= 2;
            // The displacement word sits right after the opcode word, high byte first. No range
            // check is made, so only the low 16 bits are stored.
            bytes[source + 2] = (byte)(dest >> 8);
            bytes[source + 3] = (byte)(dest);
        }

        internal static IEnumerable<byte> PUSH(AddressRegisters target)
        {
            // An address register is always pushed as a long. The predecrement on A7 runs before
            // the write.
            return M68K.MOVE(Sizes.L, target, MoveModes.An, AddressRegisters.A7, MoveModes.Minus_An);
        }

        internal static IEnumerable<byte> PUSH(Sizes size, DataRegisters target)
        {
            return M68K.MOVE(size, target, AddressRegisters.A7, MoveModes.Minus_An);
        }

        internal static IEnumerable<byte> POP(AddressRegisters target)
        {
            // The postincrement on A7 runs after the read, so the pop mirrors the push.
            return M68K.MOVE(Sizes.L, AddressRegisters.A7, MoveModes.An_Plus, target, MoveModes.An);
        }

        internal static IEnumerable<byte> POP(Sizes size, DataRegisters target)
        {
            return M68K.MOVE(size, AddressRegisters.A7, MoveModes.An_Plus, target);
        }

        /// <summary>
        /// Converts the bits to an array, reversing the order due to conversion to standard byte notation
        /// </summary>
        private static List<byte> BitsToBytes(BitArray bits)
        {
            // A 16-bit array gives two bytes. CopyTo puts bit 0 in the low bit of the first byte.
            byte[] ret = new byte[bits.Length / 8];
            bits.CopyTo(ret, 0);

            // Reversing puts bits 8-15 first. For example, bit 14 alone gives 0x00,0x40 before the
            // reverse and 0x40,0x00 after.
            return ret.Reverse().ToList();
        }

        /// <summary>
        /// Sets the bits in a single byte by the given value, starting from the offset bit, of size many.
        /// this EXCLUDES (size + offset)
        /// </summary>
        private static void SetBits(BitArray bits, byte value, byte offset, byte size)
        {
            // value yields exactly eight bits, so a size above 8 would index past them. Bits of
            // value above size are dropped, and offset + size must stay within bits.
            var val = new BitArray(new byte[] { value });

            for (int i = 0; i < size; i++)
            {
                bits[i + offset] = val[i];
            }
        }

        /// <summary>
        /// Converts an int value to a word for most 68k methods
        /// </summary>
        private static IEnumerable<byte> ToWord(int value)
        {
            // The Int16 cast keeps the low 16 bits, so 0x12345 becomes 0x23 0x45. The reverse
            // assumes GetBytes returns low byte first, as on a little-endian host.
            return BitConverter.GetBytes((Int16)value).Reverse();
        }

        /// <summary>
        /// Converts an int to the long for 68k methods
        /// </summary>
        private static IEnumerable<byte> ToLong(int value)
        {
            // Same as ToWord but all four bytes, high byte first.
            return BitConverter.GetBytes(value).Reverse();
        }
        #endregion
    }
}
