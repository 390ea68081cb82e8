/*
 * Defines the kinds a variable can be declared as, serialized by name through StringEnumConverter;
 * each InlineDocument says what the Value field holds for that kind, such as a default, a fixed
 * number, initial text or a length.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Scorpion.Entities {
    #region Enums

    [JsonConverter(typeof(StringEnumConverter))]
    public enum VariableTypes {
        [InlineDocument("Variable: A changeable number. Value field contains the default value.")]
        Variable,
        [InlineDocument("Constant: An unchangable number. Value field contains the hard coded value.")]
        Constant,
        [InlineDocument("String: A set of ASCII characters. Value field contains the initial value (length cannot be changed)")]
        String,
        [InlineDocument("Array: Reserve empty space in memory. Value field contains the length")]
        Array,
        [InlineDocument("Hardware Register: ADVANCED. Peek or poke the bare metal.")]
        HardwareRegister,
        [InlineDocument("Alias: Add an alternative name for another variable e.g. actor_health = actor_var1")]
        Alias,
        [InlineDocument("LookUpTable: Array that reads from a text file with one constant per line. Read only.")]
        LookUpTable,
        /// <summary>
        /// ArrayByte takes 7 and is the only member without a description.
        /// </summary>
        [Dangerous]
        ArrayByte,
    }

    #endregion
}
