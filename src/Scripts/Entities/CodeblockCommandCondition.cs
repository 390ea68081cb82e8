/*
 * Describes one comparison in a codeblock command's condition: left and right operand strings, a
 * comparison kind and a joiner to the following condition. ToString renders it as readable text
 * with the joiner appended, so the conditions in a list can be shown one after another. Create
 * wraps one new condition in a single-element sequence.
 */
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.Entities
{
    [System.Serializable]
    public class CodeblockCommandCondition
    {
        public Scorpion.Entities.Comparisons Comparison;
        public Scorpion.Entities.ComparisonNext ComparisonNext;
        public string LeftSide = "";
        public string RightSide = "";

        #region Properties

        /// <summary>
        /// A condition is valid only when the left operand has non-whitespace text; the right side
        /// may be empty, since NotZero uses only LeftSide.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(LeftSide);

        /// <summary>
        /// Example: LeftSide "hp", RightSide "3", Comparison LessThan and ComparisonNext And give
        /// "hp &lt; 3 AND ", with the trailing joiner left for the next condition's text.
        /// </summary>
        public override string ToString()
        {
            string Result;

            switch (Comparison)
            {
                case Scorpion.Entities.Comparisons.Equals:
                    Result = LeftSide + " == " + RightSide;
                    break;
                case Scorpion.Entities.Comparisons.GreaterThan:
                    Result = LeftSide + " > " + RightSide;
                    break;
                case Scorpion.Entities.Comparisons.GreaterThanOrEqual:
                    Result = LeftSide + " >= " + RightSide;
                    break;
                case Scorpion.Entities.Comparisons.LessThan:
                    Result = LeftSide + " < " + RightSide;
                    break;
                case Scorpion.Entities.Comparisons.LessThanOrEqual:
                    Result = LeftSide + " <= " + RightSide;
                    break;
                case Scorpion.Entities.Comparisons.NotEquals:
                    Result = LeftSide + " != " + RightSide;
                    break;
                case Scorpion.Entities.Comparisons.BitTest:
                    Result = "Test bit " + RightSide + " on " + LeftSide;
                    break;
                case Scorpion.Entities.Comparisons.BitTestZero:
                    Result = "Test bit " + RightSide + " on " + LeftSide + " is zero";
                    break;
                case Scorpion.Entities.Comparisons.NotZero:
                // NotZero shares this branch with any unlisted Comparison value, so an unknown
                // value still prints as a not-zero test.
                default:
                    Result = LeftSide + " is not zero";
                    break;
            }

            // Any ComparisonNext other than And or Or adds nothing, leaving the text without a
            // trailing joiner.
            switch (ComparisonNext)
            {
                case Scorpion.Entities.ComparisonNext.And:
                    Result += " AND ";
                    break;
                case Scorpion.Entities.ComparisonNext.Or:
                    Result += " OR ";
                    break;
            }

            return Result;
        }

        public static IEnumerable<CodeblockCommandCondition> Create(string leftSide, Scorpion.Entities.Comparisons comparison, string rightSide)
        {
            var condition = new CodeblockCommandCondition()
            {
                LeftSide = leftSide,
                Comparison = comparison,
                RightSide = rightSide
            };            

            return new[] { condition };
        }
        #endregion
    }
}
