/*
 * TinyCsvParser converter that replaces a code read from a CSV column with the value mapped to it
 * in a supplied dictionary.
 */
using System;
using System.Collections.Generic;
using TinyCsvParser.TypeConverter;

namespace TelraDex.Service
{
    internal class CodeIdConverter : ITypeConverter<string>
    {
        readonly Dictionary<string, string> dictionary;
        public CodeIdConverter(Dictionary<string, string> dictionary)
        {
            this.dictionary = dictionary;
        }
        
        public Type TargetType => typeof(string);


        public bool TryConvert(string value, out string result)
        {
            result = null;
            // An unknown code fails conversion, so the row is reported invalid and
            // VerifierLignesCsv rejects the whole file.
            if(!dictionary.ContainsKey(value)) { return false; }
            result = dictionary[value];
            return true;
        }
    }
}
