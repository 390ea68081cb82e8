using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.Compiler;

namespace Scorpion.Entities
{
    public class CodeBlockExpression
    {
        public string Error;
        public List<CodeBlockExpressionPart> Parts = new List<CodeBlockExpressionPart>();

        public CodeBlockExpression(string source)
        {
            if (source == null) return;
            try
            {
                source = source.TrimToLowerInvariant();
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
                            int x = 0;
                            do
                            {
                                if (i >= source.Length)
                                {
                                    throw new Exception("Unclosed brackets index");
                                }
                                c = source[i];
                                switch (c)
                                {
                                    case '(':
                                        x++;
                                        break;
                                    case ')':
                                        x--;
                                        break;
                                }
                                stringBuilder.Append(c);
                                i++;
                            } while (x > 0);
                            i--;
                            continue;
                        }
                        case '[':
                        {
                            // Begin array index
                            int x = 0;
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
                                        x++;
                                        break;
                                    case ']':
                                        x--;
                                        break;
                                }
                                stringBuilder.Append(c);
                                i++;
                            } while (x > 0);
                            i--;
                            continue;
                        }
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
                        case '<':
                            // Shift Left
                            if (source[i + 1] != '<') continue;
                            AppendPart(currentPart, stringBuilder);
                            currentPart = new CodeBlockExpressionPart(CodeBlockExpressionPart.ExpressionOperations.ShiftLeft);
                            i++;
                            continue;
                    }
                    stringBuilder.Append(c);
                }
                AppendPart(currentPart, stringBuilder);
            }
            catch (Exception err)
            {
                this.Error = err.Message;
            }
        }
        private void AppendPart(CodeBlockExpressionPart part, StringBuilder sb)
        {
            Parts.Add(part);
            string sbString = sb.ToString().TrimToLowerInvariant();
            while (sbString.EndsWith(".") || sbString.EndsWith(",")) sbString = sbString.RemoveLastCharacters(1);
            if (Compiler_Base.Instance != null && Compiler_Base.Instance.VM_Alias.ContainsKey(sbString)) sbString = Compiler_Base.Instance.VM_Alias[sbString];
            if (sbString.Contains("("))
            {
                part.Brackets = sbString.Substring(sbString.IndexOf("(") + 1);
                part.Brackets = part.Brackets.Substring(0, part.Brackets.LastIndexOf(")"));
                sbString = "";
                sb.Clear();
                return;
            }
            if (sbString.Contains("["))
            {
                var split = sbString.Split('[');
                sbString = split[0];
                if (split.Length > 1)
                {
                    part.ArrayIndex = split[1].Split(']')[0].TrimToLowerInvariant();
                }
            }

            sb.Clear();
            if (part.ExpressionOperation == CodeBlockExpressionPart.ExpressionOperations.NA || string.IsNullOrWhiteSpace(sbString))
                throw new SimpleException("Invalid expression");

            double numberVal;

            if (Compiler_Base.Instance != null)
            {
                if (sbString.ToLowerInvariant().StartsWith("0x"))
                {
                    part.Value = Convert.ToInt16(sbString, 16);
                    return;
                }

                if (sbString.ToLowerInvariant().StartsWith("0b"))
                {
                    part.Value = Convert.ToInt16(sbString.Substring(2), 2);
                    return;
                }

                if (Functions.ParseToDouble(sbString, out numberVal))
                {
                    part.Value = numberVal;
                    return;
                }

                if (Compiler_Base.Instance.ValidConstants.Contains(sbString))
                {
                    part.Constant = sbString;
                    return;
                }

                if (Compiler_Base.Instance.ActorAndEventTags.ContainsKey(sbString))
                {
                    part.Constant = sbString;
                    return;
                }

                if (Compiler_Base.Instance.ValidVariables.ContainsKey(sbString))
                {
                    part.Variable = sbString;
                    return;
                }
            }
            else
            {
                if (sbString.ToLowerInvariant().StartsWith("0x"))
                {
                    return;
                }

                if (sbString.ToLowerInvariant().StartsWith("0b"))
                {
                    return;
                }

                if (Functions.ParseToDouble(sbString, out numberVal))
                {
                    return;
                }

                if (Manager.Instance.ValidConstants.Contains(sbString))
                {
                    return;
                }

                if (Manager.Instance.ActorAndEventTags().Contains(sbString))
                {
                    return;
                }

                if (Manager.Instance.ValidVariables(false, true, false, false).ContainsKey(sbString))
                {
                    return;
                }
            }
            throw new SimpleException("Unknown symbol: " + sbString);
        }
    }
}
