/*
 * Holds the allowed values for a BIOS field, parsed from a JSON array whose entries are integers,
 * strings, or two-element [low, high] arrays. IsInScope tests an int against the single integers
 * and the inclusive ranges, and ToJson rebuilds the same array shape.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PRINEREL.BiosTool.Net.Service
{
    internal class BiosFieldScope
    {
        private readonly List<Object> ScopeValues = new List<Object>();

        internal BiosFieldScope(JToken scopeArr)
        {
            // Tokens of any other JSON type, such as floats or booleans, are dropped, and elements
            // past the second in a range array are ignored.
            foreach (var value in scopeArr)
            {
                if (value.Type == JTokenType.Integer)
                {
                    ScopeValues.Add(value.Value<int>());
                }
                else if (value.Type == JTokenType.String)
                {
                    ScopeValues.Add(value.Value<string>());
                }
                else if (value.Type == JTokenType.Array)
                {
                    if (value is JArray arr)
                        ScopeValues.Add(((int)arr[0], (int)arr[1]));
                }
            }
        }

        internal Boolean IsInScope(int value)
        {
            // String entries never match, so a scope holding only names puts no value in range.
            // With [1, [5, 8]], the values 6 and 1 match but 4 does not.
            bool isInScope = false;
            foreach (Object scopeEntry in ScopeValues)
                if (scopeEntry is ValueTuple<int, int> tuple)
                {
                    // Checking for range of values
                    if (value >= tuple.Item1 && value <= tuple.Item2)
                    {
                        isInScope = true;
                        break;
                    }
                }
                else if (scopeEntry is int intEntry && value == intEntry)
                {
                    isInScope = true;
                    break;
                }

            return isInScope;
        }

        internal JArray ToJson()
        {
            JArray jsonValues = new JArray();
            // Entries are written back in their original order, with ranges as two-element arrays.
            foreach (object scopeValue in ScopeValues)
            {
                if (scopeValue is ValueTuple<int, int> range)
                {
                    // Range of values (x..y)
                    jsonValues.Add(new JArray(range.Item1, range.Item2));
                }
                else if (scopeValue is int intValue)
                {
                    // Single hex number (0x10)
                    jsonValues.Add(intValue);
                }
                else if (scopeValue is string stringValue)
                {
                    // variableName
                    jsonValues.Add(stringValue);
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            return jsonValues;
        }
    }
}
