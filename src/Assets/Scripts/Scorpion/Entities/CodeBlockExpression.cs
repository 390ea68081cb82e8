/*
 * Splits one expression string into a flat, ordered list of operand parts, each tagged with the
 * operator written before it, and reports failure through Error instead of throwing. The
 * constructor trims and lowercases the text, then scans it one character at a time. Bracketed
 * spans are copied whole, so operators inside them are not split. Each operator hands the text
 * gathered so far to AppendPart before a new part starts. AppendPart adds the part to Parts, then
 * classifies its token as bracket content, array access, number, constant, tag or variable, and
 * throws when nothing matches. No precedence is applied; parts stay in source order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.Compiler;

namespace Scorpion.Entities
{
    public class CodeBlockExpression
    {
        /// <summary>
        /// Null after a successful parse; otherwise the message of the exception that stopped
        /// parsing, while Parts keeps whatever was added up to that point, including the part that
        /// failed.
        /// </summary>
        public string Error;
        public List<CodeBlockExpressionPart> Parts = new List<CodeBlockExpressionPart>();

        public CodeBlockExpression(string source)
        {
            // A null source leaves Parts empty and Error null; an empty or all-space source
            // instead reaches the final AppendPart with no token and sets Error to "Invalid
            // expression".
            if (source == null) return;
            try
            {
                source = source.TrimToLowerInvariant();
                // The first part starts as Add, so a leading value carries Add unless the text
                // begins with a minus.
                CodeBlockExpressionPart currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Add);
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < source.Length; i++)
                {
                    char c = source[i];

                    switch (c)
                    {
                        case '(':
                        {
                            // Begin subexpression or function.
                            int depth = 0;
                            // The loop starts on the opening bracket, so depth becomes 1 on the
                            // first pass and the copy ends at the matching close; for "(a+(b))*2"
                            // the builder gets "(a+(b))" and the inner plus is not treated as an
                            // operator.
                            do
                            {
                                if (i >= source.Length)
                                {
                                    // Reached when the text ends before depth returns to zero, as
                                    // in "(a+b".
                                    throw new Exception("Unclosed brackets index");
                                }
                                c = source[i];
                                switch (c)
                                {
                                    case '(':
                                        depth++;
                                        break;
                                    case ')':
                                        depth--;
                                        break;
                                }
                                stringBuilder.Append(c);
                                i++;
                            } while (depth > 0);
                            // The loop leaves i one past the closing bracket; stepping back lets
                            // the for loop's increment land there instead of skipping a character.
                            i--;
                            continue;
                        }
                        case '[':
                        {
                            // Begin array index
                            int depth = 0;
                            // Same depth-counted copy as for round brackets, so "arr[i+1]" stays
                            // one token for AppendPart to split.
                            do
                            {
                                if (i >= source.Length)
                                {
                                    throw new Exception("Unclosed array index");
                                }
                                c = source[i];
                                switch (c)
                                {
                                    case '[':
                                        depth++;
                                        break;
                                    case ']':
                                        depth--;
                                        break;
                                }
                                stringBuilder.Append(c);
                                i++;
                            } while (depth > 0);
                            i--;
                            continue;
                        }
                        // Three cases: after a value ("a-b") the minus closes "a" and opens a Sub
                        // part; at the very start ("-a") the pending first part becomes Sub; right
                        // after another operator ("a*-3") the minus becomes the first character of
                        // the next token, here "-3".
                        case '-':
                            // Subtract operation.
                            if (stringBuilder.ToString().Trim().Length > 0)
                            {
                                AppendPart(currentPart, stringBuilder);
                                currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Sub);
                            }
                            else if (Parts.Count == 0)
                            {
                                currentPart.ExpressionOperation = CodeBlockExpressionPart.ExpressionOperations.Sub;
                            }
                            else
                            {
                                // Unary minus applied to next value.
                                stringBuilder.Append(c);
                            }
                            continue;
                        // Each binary operator closes the pending token, so two operators in a row
                        // or a trailing one ("a+") leaves an empty token and AppendPart throws
                        // "Invalid expression".
                        case '+':
                            // Add operation.
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Add);
                            continue;
                        case '*':
                            // Multiply operation.
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Mul);
                            continue;
                        case '/':
                            // Divide operation.
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Div);
                            continue;
                        case '%':
                            // Modulo operation.
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Mod);
                            continue;
                        case '&':
                            // And operation.
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.And);
                            continue;
                        case '^':
                            // Xor operation.
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Xor);
                            continue;
                        case '|':
                            // Or operation.
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.Or);
                            continue;
                        case '>':
                            // Shift Right
                            if (source[i + 1] != '>') continue;
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.ShiftRight);
                            i++;
                            continue;
                        // Mirrors the shift-right case for "<<".
                        case '<':
                            // Shift Left
                            if (source[i + 1] != '<') continue;
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.ShiftLeft);
                            i++;
                            continue;
                    }
                    // Every other character, spaces included, joins the current token; only the
                    // ends are trimmed later, so "a b" stays one token.
                    stringBuilder.Append(c);
                }
                // Flushes the last token, which is why text ending in an operator fails here.
                AppendPart(currentPart, stringBuilder);
            }
            catch (Exception err)
            {
                this.Error = err.Message;
            }
        }
        /// <summary>
        /// Takes the finished token out of the builder, fills the matching field of part and clears
        /// the builder; the part is already in Parts before any check can throw.
        /// </summary>
        private void AppendPart(CodeBlockExpressionPart part, StringBuilder sb)
        {
            Parts.Add(part);
            // Trailing dots and commas are then stripped, so "x.," becomes "x".
            string token = sb.ToString().TrimToLowerInvariant();
            while (token.EndsWith(".") || token.EndsWith(",")) token = token.RemoveLastCharacters(1);
            // Alias replacement comes before the bracket and array checks, so an alias can expand
            // to either form.
            if (Compiler_Base.Instance != null && Compiler_Base.Instance.VM_Alias.ContainsKey(token)) token = Compiler_Base.Instance.VM_Alias[token];
            if (token.Contains("("))
            {
                // Keeps the text between the first '(' and the last ')' unparsed in Brackets:
                // "(a+b)" gives "a+b", and for "abs(x)" the text before the bracket is not kept.
                // The token is not checked further.
                part.Brackets = token.Substring(token.IndexOf("(") + 1);
                part.Brackets = part.Brackets.Substring(0, part.Brackets.LastIndexOf(")"));
                token = "";
                sb.Clear();
                return;
            }
            if (token.Contains("["))
            {
                // "arr[i+1]" gives token "arr" and ArrayIndex "i+1"; the name before the bracket
                // is then checked like any other token.
                var split = token.Split('[');
                token = split[0];
                if (split.Length > 1)
                {
                    part.ArrayIndex = split[1].Split(']')[0].TrimToLowerInvariant();
                }
            }

            sb.Clear();
            // An empty token reaches here when two operators are adjacent or the text ends with an
            // operator.
            if (part.ExpressionOperation == CodeBlockExpressionPart.ExpressionOperations.NA || string.IsNullOrWhiteSpace(token))
                throw new SimpleException("Invalid expression");

            double numberVal;

            // With a compiler instance the part's fields are filled; checks run in a fixed order
            // and the first match returns, so a name that is both a constant and a variable is
            // stored as a Constant.
            if (Compiler_Base.Instance != null)
            {
                if (token.ToLowerInvariant().StartsWith("0x"))
                {
                    // Convert.ToInt16 with base 16 accepts the "0x" prefix, so "0x10" gives 16;
                    // text too long for 16 bits throws, and the message ends up in Error.
                    part.Value = Convert.ToInt16(token, 16);
                    return;
                }

                if (token.ToLowerInvariant().StartsWith("0b"))
                {
                    // Base-2 conversion does not accept a prefix, so "0b" is cut first: "0b101"
                    // gives 5.
                    part.Value = Convert.ToInt16(token.Substring(2), 2);
                    return;
                }

                if (Functions.ParseToDouble(token, out numberVal))
                {
                    part.Value = numberVal;
                    return;
                }

                if (Compiler_Base.Instance.ValidConstants.Contains(token))
                {
                    part.Constant = token;
                    return;
                }

                // Tags are stored in Constant, the same field as named constants.
                if (Compiler_Base.Instance.ActorAndEventTags.ContainsKey(token))
                {
                    part.Constant = token;
                    return;
                }

                if (Compiler_Base.Instance.ValidVariables.ContainsKey(token))
                {
                    part.Variable = token;
                    return;
                }
            }
            else
            {
                // Without a compiler instance the same order is checked against Manager's lists
                // only to validate the token; the part's fields stay unset.
                if (token.ToLowerInvariant().StartsWith("0x"))
                {
                    return;
                }

                if (token.ToLowerInvariant().StartsWith("0b"))
                {
                    return;
                }

                if (Functions.ParseToDouble(token, out numberVal))
                {
                    return;
                }

                if (Manager.Instance.ValidConstants.Contains(token))
                {
                    return;
                }

                if (Manager.Instance.ActorAndEventTags().Contains(token))
                {
                    return;
                }

                if (Manager.Instance.ValidVariables(false, true, false, false).ContainsKey(token))
                {
                    return;
                }
            }
            // Reached only when every check above failed; the unknown token is named in the
            // message.
            throw new SimpleException("Unknown symbol: " + token);
        }
    }
}
