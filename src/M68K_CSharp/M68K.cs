/*
 * Names the fields of Motorola 68000 instruction encodings. Condition codes follow the standard
 * 0–15 order (True 0 through LessThanOrEqual 15), and operand sizes B, W and L are 0, 1 and 2.
 * Alongside these are addressing modes, registers, and the opcode-line numbers held in an
 * instruction's top four bits.
 */
namespace M68K_CSharp {
    public enum ConditionCodes {
        True,
        False,
        High,
        LowOrSame,
        CarryClear,
        CarrySet,
        NotEqual,
        Equal,
        OverflowClear,
        OverflowSet,
        Plus,
        Minus,
        GreaterThanOrEqual,
        LessThan,
        GreaterThan,
        LessThanOrEqual
    }
        
    public enum Sizes {

        B,
        W,
        L
    }
    public enum Directions {
        
        R,
        L
    }
    /// <summary>
    /// Data, D16_PC, xxxW and xxxL all equal 7, the 68000 extended mode, where the register field
    /// picks the variant. Because they are one value, they cannot be told apart at run time or used
    /// as separate case labels in one switch.
    /// </summary>
    public enum MoveModes {
        Dn,                                          
        An,                                          
        An_In,                                       
        An_Plus,                                     
        Minus_An,                                    
        D16_An,                                      
        Data = 7,

        D16_PC = 7,                                   
        xxxW = 7,

        xxxL = 7

    }
    /// <summary>
    /// Values are the opcode's top nibble, for example And 12 is 0xC and Add 13 is 0xD. Groups
    /// sharing a line compare equal: Or and Divs 8, Eor and Cmp 11, And and Muls 12, AS and LS 14,
    /// AddQ and SubQ 5, and Tst, Jmp and Jsr 4.
    /// </summary>
    public enum GeneralOpModes {
        // And group
        And = 12,
        
        // Or group
        Or = 8,
        
        // Eor group
        Eor = 11,
        
        // Cmp group
        Cmp = 11,
        
        // Tst group
        Tst = 4,
        
        // Divs group
        Divs = 8,

        //Muls Group
        Muls = 12,

        // Sub group
        Sub = 9,
        SubQ = 5,
        
        // Add group
        Add = 13,
        AddQ = 5,

        // Shift
        AS = 14,
        LS = 14,
        
        // Jump
        Jmp = 4,
        
        // Jump subroutine
        Jsr = 4,
        
        // Branches
        Bcc = 6,
    }
    public enum DataRegisters {
        D0,
        D1,
        D2,
        D3,
        D4,
        D5,
        D6,
        D7
    }
    
    public enum AddressRegisters {
        A0,
        A1,
        A2,
        A3,
        A4,
        A5,
        A6,
        A7
    }
    public enum MiscRegisters {
        /// <summary>
        /// Under mode 7, register field 4 selects immediate data.
        /// </summary>
        ConstData = 4,
    }
    
}
