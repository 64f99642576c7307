using System.Linq;
using Newtonsoft.Json;
using Prinerel.YoyoHostCommands.Data.Field;
using Prinerel.YoyoHostCommands.Data.Layouts.BitfieldsFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.BitmapFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.DropdownFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.StructFieldLayout;
using Prinerel.YoyoHostCommands.Data.Layouts.TextboxFieldLayout;
using Xunit;

namespace HostCommand.Tests
{
    /// <summary>
    /// 035's rules for reading a little-endian hex string into the layouts of a command field.
    /// </summary>
    public class CmdFieldTests
    {
        /// <summary>
        /// The JSON is written with single quotes and swapped to double quotes here, so no name in
        /// it may contain a single quote.
        /// </summary>
        private static CmdField Field(string json) => JsonConvert.DeserializeObject<CmdField>(json.Replace('\'', '"'));

        private static uint TextboxValue(CmdField field) => ((TextboxFieldLayout)field.LayoutInstance).GetValue();

        private static CmdField[] Children(CmdField field) =>
            ((StructFieldLayout)field.LayoutInstance).FieldsInternal.ToArray();

        [Fact]
        public void BitfieldsTakeTheirMaskedBitsAndBitmapsTheirSetEntries()
        {
            var bitfields = Field("{'Type':'BITFIELDS','Size':8,'Layout':{'Fields':[" +
                                  "{'Name':'Low','Mask':7,'StartIndex':0},{'Name':'High','Mask':7,'StartIndex':4}]}}");
            // 0xB4 is 1011 0100: Low takes bits 2..0 (100 = 4) and High bits 6..4 (011 = 3). Bit 7
            // belongs to no field, so the value rebuilt from the fields is 0x34.
            bitfields.SetValue("B4");
            var layout = (BitfieldsFieldLayout)bitfields.LayoutInstance;
            Assert.Equal(new uint[] { 4, 3 }, layout.FieldsInternal.Select(f => f.GetValue()));
            Assert.Equal(0x34u, layout.GetValue());

            var bitmap = Field("{'Type':'BITMAP','Size':8,'Layout':{'Data':[{'Text':'A','Value':1},{'Text':'B','Value':4}]}}");
            // Value 4 checks only entry B, whose value is 4, and leaves A (value 1) unchecked.
            bitmap.SetValue("04");
            var bitmapLayout = (BitmapFieldLayout)bitmap.LayoutInstance;
            Assert.Equal(new[] { false, true }, bitmapLayout.DataInternal.Select(f => f.Checked));
            Assert.Equal(4u, bitmapLayout.GetValue());
        }

        /// <summary>
        /// A struct with fields that are not whole bytes is unpacked from its lowest bit, and takes
        /// only its own span of the string, so the field after it reads the next byte.
        /// </summary>
        [Fact]
        public void BitPackedStructIsUnpackedFromItsOwnSpan()
        {
            var field = Field("{'Type':'STRUCT','Layout':{'Fields':[" +
                              "{'Name':'Bits','Type':'STRUCT','Layout':{'Fields':[{'Name':'A','Type':'TEXTBOX','Size':3,'Layout':{}}," +
                              "{'Name':'B','Type':'TEXTBOX','Size':5,'Layout':{}}]}}," +
                              "{'Name':'Next','Type':'TEXTBOX','Size':8,'Layout':{}}]}}");
            // 3 + 5 bits for Bits and 8 for Next make 16 bits, so four hex digits.
            Assert.Equal(16u, field.GetSize());
            // 0xAB is 1010 1011: A takes the lowest 3 bits (011 = 3), B the next 5 (10101 = 0x15),
            // and Next the following byte, 0x12.
            field.SetValue("AB12");
            var children = Children(field);
            Assert.Equal(new uint[] { 0x3, 0x15 }, Children(children[0]).Select(TextboxValue));
            Assert.Equal(0x12u, TextboxValue(children[1]));
        }

        /// <summary>
        /// The value of a field switches the layout of the field that depends on it.
        /// </summary>
        [Fact]
        public void DependentFieldTakesTheLayoutOfItsSourceValue()
        {
            const string json = "{'Type':'STRUCT','Layout':{'Fields':[" +
                                "{'Name':'Mode','Type':'TEXTBOX','Size':8,'Layout':{}}," +
                                "{'Name':'Value','Type':'DROPDOWN','Size':8,'Layout':{'Data':[{'Text':'Off','Value':0}]}," +
                                "'CmdFieldDependency':{'FieldName':'Mode','DependencyCases':[" +
                                "{'Key':0,'Value':{'Data':[{'Text':'Off','Value':0}]}},{'Key':1,'Value':{'Data':[{'Text':'Five','Value':5}]}}]}}]}}";
            var field = Field(json);
            // Mode reads 01, so case 1 applies and Value 05 is the Five entry.
            field.SetValue("0105");
            Assert.Equal("Five", ((DropdownFieldLayout)Children(field)[1].LayoutInstance).GetStringValue());

            field = Field(json);
            // Mode reads 00, so case 0 applies. Its only entry is Off (0), and the dropdown reads
            // 0 although the byte is 05.
            field.SetValue("0005");
            Assert.Equal(0u, ((DropdownFieldLayout)Children(field)[1].LayoutInstance).GetValue());
        }

        [Fact]
        public void DropdownEntryWithoutValueIsPassedOverWhenAValueIsSet()
        {
            // "None" has no Value, and setting 05 must still reach Five.
            var field = Field("{'Type':'DROPDOWN','Size':8,'Layout':{'Data':[{'Text':'None'},{'Text':'Five','Value':5}]}}");
            field.SetValue("05");
            Assert.Equal("Five", ((DropdownFieldLayout)field.LayoutInstance).GetStringValue());
        }
    }
}
