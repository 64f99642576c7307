namespace Prinerel.Data.Message.Generic
{
    /// <summary>
    /// An OperationMessage that also carries the operation's data.
    /// </summary>
    public class OperationReturnDataGeneric<TDataType> : OperationMessage
    {
        public TDataType Data { get; set; }
    }
}
