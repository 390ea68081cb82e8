/*
 * Describes a compiled VM variable: plain values, strings, arrays, hardware registers, file-loaded
 * lookup tables, or unregistered actor and control fields. Most constructors fill Values with
 * initial data and call AddVariable, which takes an offset from the compiler's running word
 * counters and registers the name. Export later writes Values at Size bytes each, and
 * GetMemoryAddress turns the word offset into a byte address. The static lookups resolve aliases
 * and array syntax against the compiler's variable table.
 */
using Assets.Scripts.Compiler;

using Scorpion.Entities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Assets.Scripts.VM
{
    public class VM_Variable
    {
        public enum DynamicTypes
        {
            none = 0,
            actor = 1,
            control = 2,
        }


        internal string ID;

        /// <summary>
        /// In words for normal variables, negative for lookup tables, and the register address
        /// itself for hardware registers.
        /// </summary>
        internal int MemoryOffset;
        internal string Codeblock;
        internal string OriginalString;
        internal bool IsString;
        private DynamicTypes DynamicType;
        internal int EntityType;
        internal int EntityVariable;
        /// <summary>
        /// Storage rounded up to whole words: 5 byte values take 3 words, and 3 long values take 6.
        /// </summary>
        internal int LengthInWords
        {
            get
            {
                if (Size == 1)
                {
                    return (Values.Count + 1) / 2;
                }
                else if (Size == 2)
                {
                    return Values.Count;
                }
                else
                {
                    return Values.Count * 2;
                }
            }
        }
        public ExpansionModes ExpansionMode;
        public bool IsHardwareRegister;
        public bool IsLookupTable;
        internal int ExpectedAlignment;

        public M68K_CSharp.Sizes M68KSize
        {
            get
            {
                switch (ExpansionMode)
                {
                    case ExpansionModes.Byte:
                        return M68K_CSharp.Sizes.B;
                    case ExpansionModes.Word:
                        return M68K_CSharp.Sizes.W;
                    case ExpansionModes.Long:
                    // Fractions are stored as longs; see Export for the scaling.
                    case ExpansionModes.Fraction:
                        return M68K_CSharp.Sizes.L;
                    default:
                        throw new SimpleException("Unknown 68k size error");
                }
            }
        }

        /// <summary>
        /// Tags the offset with bit 15 for long and bit 14 for word, leaving byte and fraction
        /// offsets as they are. A word variable at offset 10 encodes as 0x400A.
        /// </summary>
        public int EncodedMemoryOffset
        {
            get
            {
                var encodedOffset = MemoryOffset;
                if (ExpansionMode == ExpansionModes.Long)
                {
                    encodedOffset = encodedOffset | 0x8000;
                }
                else if (ExpansionMode == ExpansionModes.Word)
                {
                    encodedOffset = encodedOffset | 0x4000;
                }
                return encodedOffset;
            }
        }

        internal static VM_Variable GetStringVariable(string variable)
        {
            variable = variable.TrimToLowerInvariant();
            // Aliases are followed recursively until a real name is reached, and the target must
            // then be a string variable.
            if (Compiler_Base.Instance.VM_Alias.ContainsKey(variable))
            {
                return GetStringVariable(Compiler_Base.Instance.VM_Alias[variable]);
            }

            if (!Compiler_Base.Instance.VM_Variables.ContainsKey(variable))
            {
                throw new SimpleException("Cannot find string variable: " + variable);
            }

            var stringVariable = Compiler_Base.Instance.VM_Variables[variable];

            if (!stringVariable.IsString)
            {
                throw new SimpleException("Variable is not string: " + variable);
            }

            return stringVariable;
        }

        internal static (VM_Variable variableData, string arrayAccess) TryGet(string variable)
        {
            if (string.IsNullOrWhiteSpace(variable))
            {
                return (null, null);
            }
            variable = variable.Trim();
            // Text after a closing bracket, as in "a[1].x", is not a variable reference.
            if (variable.Contains("]") && variable[variable.Length-1] != ']')
            {
                return (null, null);
            }

            variable = variable.TrimToLowerInvariant();
            // The alias check uses the full lowercased text, brackets included.
            if (Compiler_Base.Instance.VM_Alias.ContainsKey(variable))
            {
                return TryGet(Compiler_Base.Instance.VM_Alias[variable]);
            }

            // Splits "Foo[i+1]" into the name "foo" and the access text "i+1", which is also
            // lowercased. Without a bracket, arrayAccess stays null.
            var split = variable.Split('[');
            variable = split[0];

            if (!Compiler_Base.Instance.VM_Variables.ContainsKey(variable))
            {
                return (null, null);
            }

            string arrayAccess = null;
            if (split.Length > 1)
            {
                arrayAccess = split[1].Split(']')[0];
            }

            return (Compiler_Base.Instance.VM_Variables[variable], arrayAccess);
        }

        internal static int TryGetNumericID(string variable)
        {
            var (found, _) = TryGet(variable);
            if (found == null)
            {
                // Unknown names map to 0.
                return 0;
            }
            return found.MemoryOffset;
        }

        /// <summary>
        /// Initial values, one per element. Size is the byte width of each element and defaults to
        /// a word.
        /// </summary>
        internal List<double> Values = new List<double>();
        internal int Size = 2;

        /// <summary>
        /// Reserves one word in the counter but registers no name and sets no offset.
        /// </summary>
        internal VM_Variable()
        {
            Values.Add(0);
            Compiler_Base.Instance.VM_Variable_WordsUsed++;
        }

        //Strings can only be byte variables
        internal VM_Variable(string id, string stringValue, string codeblock)
        {
            SetExpansionMode(ExpansionModes.Byte);
            IsString = true;

            if (stringValue.Length == 0)
            {
                throw new SimpleException("Strings must have a value that is also the maximum allowable length, check codeblock " + codeblock);
            }

            //Encode string
            for (int i = 0; i < stringValue.Length; i++)
            {
                Values.Add(stringValue[i]);
            }
            Values.Add(0);

            //Phase align string variables
            if (Values.Count % 2 == 1)
            {
                Values.Add(0);
            }
            OriginalString = stringValue;

            AddVariable(id, codeblock);
        }

        internal VM_Variable(string id, double defaultValue, string codeblock, bool isArray, bool isHardwareRegister, ExpansionModes expansionMode)
        {
            SetExpansionMode(expansionMode);
            IsHardwareRegister = isHardwareRegister;

            if (isArray)
            {
                // For arrays, defaultValue is the element count and every element starts at zero.
                // A fractional count rounds up, so 4.5 gives 5 elements.
                for (var i = 0; i < defaultValue; i++)
                {
                    Values.Add(0);
                }
            }
            else
            {
                // A standalone byte variable is widened to a word of storage, while ExpansionMode
                // stays Byte. Hardware registers keep their size.
                if (!IsHardwareRegister && Size == 1)
                {
                    Size = 2;
                }

                Values.Add(defaultValue);
            }

            AddVariable(id, codeblock);
        }

        private void SetExpansionMode(ExpansionModes expansionMode)
        {
            Size = Functions.ToByteSize(expansionMode);
            ExpansionMode = expansionMode;
        }

        public VM_Variable(int entityType, int entityVariable, int size, DynamicTypes dynamicType, ExpansionModes expansionMode)
        {
            DynamicType = dynamicType;
            EntityType = entityType;
            EntityVariable = entityVariable;
            Size = size;
            ExpansionMode = expansionMode;
        }

        public VM_Variable(string id, string codeblock, string path, ExpansionModes expansionMode)
        {
            SetExpansionMode(expansionMode);
            IsLookupTable = true;

            if (!File.Exists(path))
            {
                throw new SimpleException($"LookUpTable {id} has an invalid file attached");
            }

            // Lines without '=' append a value, and "key=value" lines pad with zeros up to key and
            // set it. Lines "5" then "3=7" give [5, 0, 0, 7]. An empty line appends 0 because
            // blank text parses as 0, and extra '=' parts are ignored.
            foreach (var line in File.ReadAllLines(path))
            {
                var split = line.Split('=');
                if (split.Length == 1)
                {
                    VM_Constant.TryParse(split[0], out double arrayValue);
                    Values.Add(arrayValue);
                    continue;
                }

                VM_Constant.TryParse(split[0], out double keyValue);
                var keyInt = (int)keyValue;
                if (keyInt < 0)
                {
                    throw new Exception("Lookup tables do not support negative keys");
                }

                while (Values.Count <= keyInt)
                {
                    Values.Add(0);
                }

                VM_Constant.TryParse(split[1], out double value);
                Values[keyInt] = value;
            }

            //Phase align byte lookup tables
            if (Size == 1 && Values.Count % 2 == 1)
            {
                Values.Add(0);
            }

            AddVariable(id, codeblock);
        }

        private void AddVariable(string id, string codeBlock)
        {
            ID = id.TrimToLowerInvariant();
            Codeblock = codeBlock;
            
            // Offsets are assigned before the name checks, so the counters advance even when a
            // check below throws.
            if (IsLookupTable)
            {
                // Lookup tables grow downward in a separate raw-data area. A first 3-word table
                // gets -3, and a following 2-word table gets -5.
                Compiler_Base.Instance.VM_Variable_RawDataWordsUsed += LengthInWords;
                MemoryOffset = -Compiler_Base.Instance.VM_Variable_RawDataWordsUsed;
            }
            else if (IsHardwareRegister)
            {
                // For hardware registers the single value is the address, not an initial value.
                MemoryOffset = (int)Values[0];
            }
            else
            {
                // The byte address of the variable's first word.
                ExpectedAlignment = Compiler_Base.Instance.VM_Variable_WordsUsed * 2;
                MemoryOffset = Compiler_Base.Instance.VM_Variable_WordsUsed;
                Compiler_Base.Instance.VM_Variable_WordsUsed += LengthInWords;
            }
            
            foreach (var f in Functions.VariableForbidList)
            {
                if (ID.Contains(f))
                {
                    throw new SimpleException("Variable " + ID + " must not contain " + f);
                }
            }

            if (Compiler_Base.Instance.VM_Variables.ContainsKey(ID))
            {
                throw new SimpleException("Variable already defined: " + ID);
            }

            if (Compiler_Base.Instance.VM_Constants.ContainsKey(ID))
            {
                var context = Compiler_Base.Instance.VM_Constants[ID].Context;
                throw new SimpleException($"Tried to create variable {ID} when constant already exists ({context})");
            }

            Compiler_Base.Instance.VM_Variables[ID] = this;
        }

        /// <summary>
        /// For actor fields, loads A3 from the long at A1 + EntityType * 4. For control fields, it
        /// then also loads A3 from Control_Offset past that address. Returns whether any code was
        /// emitted; static variables emit nothing and return false.
        /// </summary>
        internal bool ConfigureDynamicVariable(List<byte> bytes)
        {
            switch (DynamicType)
            {
                case DynamicTypes.actor:
                    {
                        //Set A3 to base of entity using type
                        bytes.AddRange(M68K_CSharp.M68K.MOVE(M68K_CSharp.Sizes.L, M68K_CSharp.AddressRegisters.A1, EntityType * 4, M68K_CSharp.AddressRegisters.A3));
                        return true;
                    }
                case DynamicTypes.control:
                    {
                        //Set A3 to pointer address for entity using type
                        bytes.AddRange(M68K_CSharp.M68K.MOVE(M68K_CSharp.Sizes.L, M68K_CSharp.AddressRegisters.A1, EntityType * 4, M68K_CSharp.AddressRegisters.A3));

                        //Dereference A3's memory location
                        bytes.AddRange(M68K_CSharp.M68K.MOVE(M68K_CSharp.Sizes.L, M68K_CSharp.AddressRegisters.A3, CaldaZa.Scorpion_Actor.Control_Offset, M68K_CSharp.AddressRegisters.A3));
                        return true;
                    }
            }
            return false;
        }

        internal void Export(List<byte> VM_Bytes)
        {
            foreach (var value in Values)
            {
                switch (Size)
                {
                    case 1:
                        Functions_ByteSerialization.AddByte(VM_Bytes, (int)value);
                        break;
                    case 2:
                        Functions_ByteSerialization.AddWord(VM_Bytes, (int)value);
                        break;
                    case 4:
                        if (ExpansionMode == ExpansionModes.Fraction)
                        {
                            // Fractions are scaled by 65536 and truncated, so 1.5 becomes 98304
                            // and -0.25 becomes -16384.
                            Functions_ByteSerialization.AddLong(VM_Bytes, (int)(value * 65536d));
                        }
                        else
                        {
                            Functions_ByteSerialization.AddLong(VM_Bytes, (int)value);
                        }
                        break;
                }
            }

            // Checks the whole output list, so an odd length built up before this variable also
            // fails here.
            if ((VM_Bytes.Count & 1) == 1)
            {
                throw new SimpleException("Byte alignment error");
            }
        }

        internal int GetMemoryAddress(int variableIndex)
        {
            // Byte address of an element: offset 10 with word size and index 3 gives 26.
            return MemoryOffset * 2 + variableIndex * Size;
        }
    }
}
