/*
 * Maps label names to VM code offsets. The constructor records a label in the compiler's label
 * table and the debug database. The static lookups resolve a name through one level of aliasing to
 * its offset, and throw with a list of matching references when it is missing.
 */
using System;

using Assets.Scripts.Compiler;

namespace Assets.Scripts.VM
{
    public class VM_Label
    {
        public string ID;
        public int NumericID;
        public int Offset;

        /// <summary>
        /// Blank ids resolve to 0 instead of throwing.
        /// </summary>
        public static int TryGetOffsetSafe(string id, string context)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return 0;
            }
            else
            {
                return TryGetOffset(id, context);
            }
        }

        public static int TryGetOffset(string id, string context)
        {
            // The id is recorded as used in its original form, before trimming and lowercasing.
            Compiler_Base.Instance.UsedReferences.Add(id);

            id = id.TrimToLowerInvariant();

            if (Compiler_Base.Instance.VM_Label_Alias.ContainsKey(id))
            {
                id = Compiler_Base.Instance.VM_Label_Alias[id];
            }

            if (Compiler_Base.Instance.VM_Labels.ContainsKey(id))
            {
                return Compiler_Base.Instance.VM_Labels[id].Offset;
            }

            var suggestions = "Cannot find reference to " + id + " in context " + context + ". Please check these entities: ";

            foreach (var codeBlock in Manager.GetMatchingReferences(id, 0))
            {
                suggestions = suggestions + codeBlock.Key + " ";
            }

            throw new SimpleException(suggestions.Trim());
        }

        public VM_Label(string codeblockName, int codeBlockLine, string id, int offset, DebugDatabase DebugInfo)
        {
            ID = id;
            // Taken before insertion, so labels are numbered 0, 1, 2 in creation order.
            NumericID = Compiler_Base.Instance.VM_Labels.Count;
            Offset = offset;

            if (Compiler_Base.Instance.VM_Labels.ContainsKey(id))
            {
                throw new SimpleException("Multiple use of codeblock/label " + id);
            }

            Compiler_Base.Instance.VM_Labels[id] = this;
            DebugInfo.AddLine(codeblockName, codeBlockLine, offset, id.ToUpperInvariant());
        }
    }
}
