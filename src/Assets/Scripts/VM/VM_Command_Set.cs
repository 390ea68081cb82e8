/*
 * Assigns an expression to a variable. The constructor resolves the target, parses the expression,
 * registers itself in the compiler's command list and logs a debug line at the current VM offset.
 * GetLength and GetBytes both come from the parsed expression, which is serialized through D0.
 */
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class VM_Command_Set : VM_Command
    {
        public string Variable;
        public MathOpExpression Expression;

        public VM_Command_Set(string codeblockName, int codeblockLine, string variable, string operation, DebugDatabase DebugInfo)
        {
            var (variableEntity, arrayAccess) = VM_Variable.TryGet(variable);

            // A name that is not a declared variable or alias may still be an entity field. Its
            // offsets build an unregistered dynamic variable, which is of control type when
            // parts[1] is an actor control pointer.
            if (variableEntity == null
                && Functions.GetEntityOffsets(variable, out int type, out int offset, out string[] parts, out int attribIndex, out Scorpion.Entities.ExpansionModes customMode))
            {
                variableEntity = new VM_Variable(
                    type,
                    offset,
                    attribIndex,
                    Functions.IsActorControlPointer(parts[1]) ? VM_Variable.DynamicTypes.control : VM_Variable.DynamicTypes.actor,
                    customMode
                    );
            }
            
            if (variableEntity == null)
            {
                throw new SimpleException("Unknown variable: " + variable);
            }
            // Parsing happens before registration, so a parse failure leaves the command list
            // unchanged.
            Expression = MathOpExpression.Parse(operation, variableEntity, arrayAccess);
            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);

            if (DebugInfo != null)
            {
                DebugInfo.AddLine(
                    codeblockName,
                    codeblockLine,
                    Compiler.Compiler_Base.Instance.VM_Offset,
                    "Set '" + variable + "' to '" + operation + "'"
                    );
            }
        }

        public override int GetLength { get { return Expression.Length; } }


        public override void GetBytes(List<byte> output)
        {
            Functions_ByteSerialization.AddMathOps(output, Expression, M68K_CSharp.DataRegisters.D0);
        }
    }
}
