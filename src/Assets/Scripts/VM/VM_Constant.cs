/*
 * Named numeric constants. The constructor normalizes and validates an ID, registers it in the
 * compiler's constant table and can also map it as an actor or event tag. TryParse turns
 * expression text into a number, trying a signed decimal, then 0x hex, then a known constant name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Compiler;

namespace Assets.Scripts.VM
{
    public class VM_Constant
    {
        public string ID;
        public double Value;
        public string Context;
        public bool IsActorTag;

        public VM_Constant(string id, double value, string context, int? actorOrEventTagId = null)
        {
            ID = id.TrimToLowerInvariant();
            Value = value;
            Context = context;

            // The tag mapping is written before any validation, so it remains even if a later
            // check throws.
            if (actorOrEventTagId.HasValue)
            {
                IsActorTag = true;
                Compiler_Base.Instance.ActorAndEventTags[ID] = actorOrEventTagId.Value;
            }

            if (int.TryParse(id, out int parsed))
            {
                throw new SimpleException("Constants cannot be set to numeric values, check " + parsed + " in " + context);
            }

            if (string.IsNullOrWhiteSpace(ID))
            {
                throw new SimpleException("Empty constants are not allowed, check " + context);
            }

            if (Compiler_Base.Instance.VM_Constants.ContainsKey(ID))
            {
                // A redefinition is allowed only when the new constant is not a tag and the old
                // one is. In that case the tag map takes the new value and the new constant
                // replaces the old one; every other duplicate throws.
                if (!IsActorTag && Compiler_Base.Instance.VM_Constants[ID].IsActorTag)
                {
                    Compiler_Base.Instance.ActorAndEventTags[ID] = (int)value;
                    Compiler_Base.Instance.VM_Constants.Remove(ID);
                }
                else
                {
                    throw new SimpleException(
                    $"Cannot add constant {ID} for type {context} as already defined for type {Compiler_Base.Instance.VM_Constants[ID].Context}"
                    );
                }
            }

            if (Compiler_Base.Instance.VM_Variables.ContainsKey(ID))
            {
                throw new SimpleException($"Tried to create variable {ID} when constant already exists ({context})");
            }

            foreach (var f in Functions.VariableForbidList)
            {
                if (ID.Contains(f))
                {
                    throw new SimpleException("Constant " + ID + " must not contain " + f + " (" + context + ")");
                }
            }

            Compiler_Base.Instance.VM_Constants.Add(ID, this);
        }

        internal static bool TryParse(string expression, out double fastValue, bool adjustForSpeed = false)
        {
            // Blank text counts as a valid 0.
            if (string.IsNullOrWhiteSpace(expression))
            {
                fastValue = 0;
                return true;
            }

            //Handle negative sign before parsing
            float multiplier = 1;
            // One leading minus is stripped and applied after the value is found, so "-0x10" gives
            // -16.
            if (expression.StartsWith("-"))
            {
                multiplier = -1;
                expression = expression.Substring(1);
            }

            if (adjustForSpeed)
            {
                // With adjustForSpeed, the project's SpeedAdjust also scales the result. With
                // SpeedAdjust 2, "-3" becomes -6.
                multiplier *= ProjectManager.ProjectContainer.SpeedAdjust;
            }

            //Process floating point
            if (Functions.ParseToDouble(expression, out fastValue))
            {
                fastValue = fastValue * multiplier;
                return true;
            }

            //Process hex value
            if (expression.StartsWith("0x")
                && int.TryParse(
                    expression.Substring(2),
                    System.Globalization.NumberStyles.HexNumber,
                    null,
                    out int value))
            {
                fastValue = value;
                fastValue = fastValue * multiplier;
                return true;
            }

            // Constant names are matched trimmed and lowercased, and each hit is recorded in
            // UsedReferences.
            var lowerID = expression.TrimToLowerInvariant();

            if (Compiler_Base.Instance.VM_Constants.TryGetValue(lowerID, out VM_Constant constant))
            {
                Compiler_Base.Instance.UsedReferences.Add(lowerID);
                fastValue = constant.Value;
                fastValue = fastValue * multiplier;
                return true;
            }

            return false;
        }
    }
}
