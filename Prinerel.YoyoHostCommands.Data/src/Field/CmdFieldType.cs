namespace Prinerel.YoyoHostCommands.Data.Field
{
    /// <summary>
    /// Available type of host command fields.
    /// </summary>
    public enum CmdFieldType
    {
        /// <summary>Field is a textbox allowing the input of a value.</summary>
        TEXTBOX = 0,
        /// <summary>Field is a dropdown menu with multiple possible values to choose from.</summary>
        DROPDOWN = 1,
        /// <summary>Field is a checkbox allowing to define whether a value should be true or false.</summary>
        CHECKBOX = 2,
        /// <summary>Field contains multiple sub fields.</summary>
        STRUCT = 3,
        /// <summary>Field contains one sub field per bit of the 32 bits of the value.</summary>
        BITMAP = 4,
        /// <summary>Field contains multiple sub fields that can be belong to each section of the value.</summary>
        BITFIELDS = 5,
        /// <summary>Field contains chart and other fields that can be used for signal analyzation.</summary>
        SIGNAL_ANALYZER = 6
    }
}
