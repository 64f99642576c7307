namespace WiFi.Core.Api.Command.Sender.Windows
{
    /// <summary>
    /// Results of an OidSender exchange; Success is the zero status the OID handler returns.
    /// </summary>
    public enum OidStatus
    {
        Success = 0,
        InvalidLength,
        InvalidData
    }
}
