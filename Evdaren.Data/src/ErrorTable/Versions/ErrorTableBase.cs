using System;

namespace Evdaren.Data.ErrorTable.Versions
{
    /// <summary>
    /// Base of the error table layouts: each layout is a row of 32-bit fields in table order.
    /// A table shorter than its layout leaves the missing fields 0.
    /// </summary>
    public abstract class ErrorTableBase : IErrorTable
    {
        protected static uint Word(byte[] table, int index) =>
            (index + 1) * sizeof(uint) <= table.Length ? BitConverter.ToUInt32(table, index * sizeof(uint)) : 0;
    }
}
