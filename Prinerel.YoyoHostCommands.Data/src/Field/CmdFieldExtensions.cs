/*
 * Fills command fields from a little-endian hex string or a plain number. String values of STRUCT
 * fields go to SetStructLayoutValue, which links sibling dependencies and then unpacks the
 * struct's span bitwise or reads each child's slice, passing strVal by ref so every step advances
 * through one string. Other values become a uint, and the uint overload builds a typed layout from
 * Layout, stores the value in LayoutInstance and may swap the dependent field's Layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinerel.YoyoHostCommands.Data.Layouts;
using Prinerel.YoyoHostCommands.Data.Layouts.BitfieldsFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.BitmapFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.CheckboxFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.SignalsFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.StructFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.TextboxFieldLayout;

namespace Prinerel.YoyoHostCommands.Data.Field
{
    public static class CmdFieldExtensions
    {
        public static void SetValue(this CmdField cmdField, string strVal)
        {
            if (string.IsNullOrEmpty(strVal))
            {
                return;
            }

            // Structs are sliced child by child rather than parsed as one number.
            if (cmdField.Type == "STRUCT")
            {
                cmdField.SetStructLayoutValue(ref strVal);
                return;
            }

            var val = CmdFieldEditingUtils.ParseLittleEndianUInt(strVal);

            cmdField.SetValue(val);
        }

        public static void SetValue(this CmdField cmdField, uint val)
        {
            // Structs get values only through the string overload; a number is ignored for them.
            if (cmdField.Type == "STRUCT")
            {
                return;
            }
            
            // ToObject builds a new layout from the JSON each call, so the previous LayoutInstance
            // is replaced, not updated.
            var fieldLayoutSetValue = cmdField.GetFieldLayoutSetValue();

            // Unknown types and a null Layout end here: LayoutInstance stays as it was and no
            // dependency is checked.
            if (fieldLayoutSetValue == null)
            {
                return;
            }

            SetValue(cmdField, val, fieldLayoutSetValue);

            if (cmdField.DependentField?.CmdFieldDependencyInternal == null)
            {
                return;
            }
            foreach (var dependencyCase in cmdField.DependentField.CmdFieldDependencyInternal.DependencyCasesInternal)
            {
                // The first matching case wins and a null Key counts as 0: with keys 1 and 2,
                // value 2 makes the second case's Value the dependent field's Layout.
                if (dependencyCase != null && (dependencyCase.Key?.ToObject<uint>() ?? 0) == val)
                {
                    cmdField.DependentField.Layout = dependencyCase.Value;
                    return;
                }
            }
        }
        /// <summary>
        /// Unlike the overload above, never touches the dependent field.
        /// </summary>
        public static void SetValue(this CmdField cmdField, uint val, IFieldLayoutSetValue fieldLayoutSetValue)
        {
            fieldLayoutSetValue.SetValue(val);
            cmdField.LayoutInstance = fieldLayoutSetValue;
        }

        private static IFieldLayoutSetValue GetFieldLayoutSetValue(this CmdField cmdField)
        {
            switch (cmdField.Type)
            {
                case "DROPDOWN":
                    return cmdField.Layout?.ToObject<DropdownFieldLayout>();
                case "BITFIELDS":
                    return cmdField.Layout?.ToObject<BitfieldsFieldLayout>();
                case "BITMAP":
                    return cmdField.Layout?.ToObject<BitmapFieldLayout>();
                case "CHECKBOX":
                    return cmdField.Layout?.ToObject<CheckboxFieldLayout>();
                case "SIGNAL_ANALYZER":
                    return cmdField.Layout?.ToObject<SignalsFieldLayout>();
                case "TEXTBOX":
                    return cmdField.Layout?.ToObject<TextboxFieldLayout>();
            }

            return null;
        }

        private static void SetStructLayoutValue(this CmdField cmdField, ref string strVal)
        {
            var layout = cmdField.Layout?.ToObject<StructFieldLayout>();
            if (layout == null)
            {
                return;
            }
            // Links run before any child is set, so a controlling child's SetValue can already
            // replace its dependent sibling's Layout.
            layout.FieldsInternal.AddDependencies();

            // With any non-byte-sized child, the struct's own span of the string is unpacked
            // bitwise instead of being read field by field.
            if (layout.HasBitFields())
            {
                layout.SetBitStructStringValue(CmdFieldEditingUtils.GetSizeValueFromString(cmdField.GetSize(), ref strVal));
                cmdField.LayoutInstance = layout;
                return;
            }

            // Children are read in list order, so a dependent sibling only uses a swapped Layout
            // if the field controlling it comes earlier.
            foreach (var layoutField in layout.FieldsInternal)
            {
                if (layoutField.Type == "STRUCT")
                {
                    layoutField.SetStructLayoutValue(ref strVal);
                    continue;
                }

                // Once strVal runs out this returns the empty or null remainder, and
                // SetValue(string) then leaves the remaining children unset.
                var val = CmdFieldEditingUtils.GetSizeValueFromString(layoutField.GetSize(), ref strVal);
                layoutField.SetValue(val);
            }

            cmdField.LayoutInstance = layout;
        }

        /// <summary>
        /// Each field whose dependency names a sibling becomes that sibling's DependentField; with
        /// several such fields, the last wins.
        /// </summary>
        private static void AddDependencies(this IEnumerable<CmdField> fields)
        {
            var cmdFields = fields?.ToList();
            if (cmdFields == null)
            {
                return;
            }
            foreach (var field in cmdFields)
            {
                if (field.CmdFieldDependencyInternal != null)
                {
                    var fieldDependencyName = field.CmdFieldDependencyInternal.FieldName;
                    foreach (var depField in cmdFields)
                    {
                        if (depField.Name != fieldDependencyName)
                        {
                            continue;
                        }
                        depField.DependentField = field;
                    }
                }
            }
        }
        private static void SetBitStructStringValue(this StructFieldLayout layout, string strVal)
        {
            // Children take the least significant bits first: sizes 3 and 5 with value 0xA5 give 5
            // and 20. STRUCT children stay unset, as the uint overload ignores them.
            var structVal = CmdFieldEditingUtils.ParseLittleEndianUInt(strVal);
            foreach (var layoutField in layout.FieldsInternal)
            {
                var fieldSize = layoutField.GetSize();
                var fieldMask = CmdFieldEditingUtils.GetMaskFromSize(fieldSize);
                var fieldVal = structVal & fieldMask;
                layoutField.SetValue(fieldVal);
                structVal >>= (int)layoutField.GetSize();
            }
        }

        private static bool HasBitFields(this StructFieldLayout layout)
        {
            return layout.FieldsInternal.Any(layoutField => layoutField.GetSize() % 8 != 0);
        }
        /// <summary>
        /// Size in bits: a missing Size or struct layout gives 0, and a struct sums its children
        /// recursively.
        /// </summary>
        public static uint GetSize(this CmdField field)
        {
            if (field.Type != "STRUCT")
            {
                return field.Size?.ToObject<uint>() ?? 0;
            }
            var structLayout = field.Layout?.ToObject<StructFieldLayout>();
            if (structLayout == null)
            {
                return 0;
            }

            return structLayout.FieldsInternal.Aggregate((uint)0, (current, cmdField) => current + cmdField.GetSize());
        }
    }
}
