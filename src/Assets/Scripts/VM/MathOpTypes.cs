/*
 * Operation kinds for math commands: ten _Constant kinds come first, then ten _Variable kinds in a
 * parallel order, with implicit values 0 to 19.
 */
namespace Assets.Scripts.VM
{
    public enum MathOpTypes
    {
        Add_Constant,
        Sub_Constant,
        Muls_Constant,
        Div_Constant,
        Mod_Constant,
        And_Constant,
        Or_Constant,
        Xor_Constant,
        ASL_Constant,
        ASR_Constant,
        Add_Variable,
        Sub_Variable,
        Mul_Variable,
        Div_Variable,
        Mod_Variable,
        And_Variable,
        Or_Variable,
        Xor_Variable,
        ShiftLeft_Variable,
        ShiftRight_Variable
    }
}
