namespace Prinerel.Data.Message
{
    /// <summary>
    /// Outcome of a service operation as returned to the caller: Result tells success, Message
    /// carries the text (or, for some endpoints, a value such as a session id) and ErrorCode an
    /// optional numeric code (0 when unset).
    /// </summary>
    public class OperationMessage
    {
        public bool Result { get; set; }

        public string Message { get; set; }

        public int ErrorCode { get; set; }
    }
}
