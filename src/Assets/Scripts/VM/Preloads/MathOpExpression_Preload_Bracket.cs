/*
 * Compiles a stored source string as a nested expression. Serialize hands it to
 * MathOpExpression.SubExpression, which appends the code to bytes and reports the resulting
 * expansion mode.
 */
using M68K_CSharp;

using Scorpion.Entities;

using System.Collections.Generic;

namespace Assets.Scripts.VM.Preloads
{
    class MathOpExpression_Preload_Bracket : MathOpExpression_Preload_Base
    {
        private readonly string _source;

        public MathOpExpression_Preload_Bracket(string source)
        {
            _source = source;
        }

        public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
        {
            expansionMode = MathOpExpression.SubExpression(
                _source,
                bytes,
                dataRegister,
                fractionAllowed
            );
        }
    }
}
