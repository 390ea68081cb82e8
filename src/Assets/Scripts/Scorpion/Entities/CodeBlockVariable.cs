/*
 * Serializable settings for one script variable; Json.NET writes VariableType by enum name instead
 * of number, and Value is a string defaulting to "0".
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Scorpion.Entities
{
    [Serializable]
    public class CodeBlockVariable
    {
        public string Name;
        public string Notes;
        public bool PrivateSet;
        public bool Watch;
        [JsonConverter(typeof(StringEnumConverter))]
        public VariableTypes VariableType;
        public string Value = "0";
        public bool IsConstant { internal get; set; }
    }
}
