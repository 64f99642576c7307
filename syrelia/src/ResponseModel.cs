namespace syrelia
{
    /// <summary>
    /// Outcome of a gateway request: whether it passed, and the reply's message (or, for a GET reply
    /// without a result field, the whole parsed reply).
    /// </summary>
    public class ResponseModel
    {
        public bool result { get; set; }
        public dynamic message { get; set; }
    }
}
