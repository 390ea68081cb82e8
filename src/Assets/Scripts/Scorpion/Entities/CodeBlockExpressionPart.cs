/*
 * One operand of a parsed expression: the operator joining it to earlier parts, plus whichever of
 * Value, Constant, Variable, ArrayIndex or Brackets the parser filled.
 */
namespace Scorpion.Entities
{
    public class CodeBlockExpressionPart
    {
        public ExpressionOperations ExpressionOperation;
        public string Constant;
        public string Variable;
        public double? Value;
        public string ArrayIndex;
        internal string Brackets;

        public CodeBlockExpressionPart(ExpressionOperations ex)
        {
            this.ExpressionOperation = ex;
        }

        public enum ExpressionOperations
        {
            /// <summary>
            /// CodeBlockExpression never assigns this, and AppendPart rejects any part holding it.
            /// </summary>
            NA,
            Add,
            Sub,
            Mul,
            Div,
            Mod,
            And,
            Or,
            ShiftLeft,
            ShiftRight,
            Xor
        }
    }
}
