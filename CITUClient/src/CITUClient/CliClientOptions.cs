/*
 * Declares the client's own command-line switches: either start a local backend process, or send
 * to a remote host.
 */
using CommandLine;

namespace CITUClient;

public class CliClientOptions
{
    [Option('o', "open_local_daemon", Required = false, HelpText = "Start backend process.")]
    public bool OpenLocalDaemon { get; set; }

    [Option('r', "remoteDaemon", Required = false, Default = "", HelpText = "IP for remote connection.")]
    public string? RemoteDaemon { get; set; } = string.Empty;
}
