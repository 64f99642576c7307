/*
 * Forwards its command-line arguments as one text command to a backend's HTTP endpoint and prints
 * the reply. Main reads the port from Socket.cfg, and GetCommandToSend rewrites the arguments.
 * That rewrite may start a local backend or retarget the host in _ipAddress. PostCommandAsync then
 * sends the result, so the port and host must be set before it runs.
 */
using System.Diagnostics;
using System.Net;
using CITUClient;
using CommandLine;
using OEMToolsCore;

internal class Program
{
    private const string DEFAULT_PORT = "8738";
    private const string COMMAND_SEPARATOR = " ";
    private const string TOOL_NAME_FLAG = "-citu";
    private static string _port = DEFAULT_PORT;
    private static string _ipAddress = DEFAULT_IP_ADDRESS;
    /// <summary>
    /// Only tokens that exactly match a key are renamed; all other tokens pass through unchanged.
    /// </summary>
    private static readonly Dictionary<string, string> ArgumentsNamingAdapter = new()
    {
        { "--connect", "--connectBin" },
        { "--disconnect", "--disconnectBin" }
    };
    private const string DEFAULT_IP_ADDRESS = "localhost";
    private const string SOCKET_FILE_NAME = "Socket.cfg";
    private const string BACKEND_PROCESS_NAME = "CituBackend.exe";

    private static void Main(string[] args)
    {
        try
        {
            SetPortNumber();
            var command = GetCommandToSend(string.Join(COMMAND_SEPARATOR, args));
            // Wait wraps any failure in an AggregateException, so the message printed below is
            // that wrapper's message.
            PostCommandAsync(command).Wait();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private static void SetPortNumber()
    {
        // A missing file is created holding the default port, and _port keeps its default.
        if (!File.Exists(SOCKET_FILE_NAME))
        {
            File.WriteAllText(SOCKET_FILE_NAME, DEFAULT_PORT);
            return;
        }

        var fileData = File.ReadAllText(SOCKET_FILE_NAME);
        // Any text that parses as an int is kept exactly as read and used in the request URI.
        if (int.TryParse(fileData, out _))
        {
            _port = fileData;
            return;
        }
        throw new InvalidOperationException($"Invalid port name in \"{SOCKET_FILE_NAME}\" - \"{fileData}\".");
    }

    private static void OpenLocalDaemon()
    {
        // The backend is launched but not waited on, so the post below may reach it before it is
        // listening.
        var processStartInfo = new ProcessStartInfo(BACKEND_PROCESS_NAME) { UseShellExecute = true };
        Process.Start(processStartInfo);
    }

    private static string GetCommandToSend(string rawCommand)
    {
        var arguments = ParseArguments(rawCommand);
        var cliClientOptions = HelperMethods.ParseCommand<CliClientOptions>(arguments);
        // The two switches pick different hosts, so giving both is rejected before anything is
        // launched.
        if (cliClientOptions.OpenLocalDaemon && !string.IsNullOrEmpty(cliClientOptions.RemoteDaemon))
        {
            throw new InvalidOperationException("Unable to combine open local daemon and remote daemon commands.");
        }

        if (cliClientOptions.OpenLocalDaemon)
        {
            OpenLocalDaemon();
            // The flag is removed in whichever form, long or short, it was given.
            var openLocalDaemonPosition = Math.Max(arguments.IndexOf("--open_local_daemon"), arguments.IndexOf("-o"));
            arguments.RemoveAt(openLocalDaemonPosition);
        }
        else if (!string.IsNullOrEmpty(cliClientOptions.RemoteDaemon))
        {
            // This replaces localhost in the URI that PostCommandAsync builds later.
            _ipAddress = cliClientOptions.RemoteDaemon;
            // IndexOf gives -1 for an absent form, so Max picks whichever form is present, or -1
            // if neither is.
            var remoteDaemonPosition = Math.Max(arguments.IndexOf("--remoteDaemon"), arguments.IndexOf("-r"));
            if (remoteDaemonPosition < 0)
            {
                // The value was joined to the flag with an equals sign, so one token holds both.
                arguments.Remove(arguments.First(x => x.StartsWith("--remoteDaemon=")));
            }
            else
            {
                arguments.RemoveAt(remoteDaemonPosition);
                // The flag and its value sit at the same index in turn, so removing twice drops both.
                arguments.RemoveAt(remoteDaemonPosition);
            }
        }

        // For example, the tokens "--connectBin -o" become "-citu --connectBin" once -o has been
        // removed.
        return $"{TOOL_NAME_FLAG} {string.Join(COMMAND_SEPARATOR, arguments)}";
    }

    private static IList<string> ParseArguments(string rawCommand)
    {
        // Splitting on a single space means the positions of the tokens match the list that the
        // option parser sees.
        var arguments = HelperMethods.FormatCommand(rawCommand).Split(COMMAND_SEPARATOR).ToList();
        for (var i = 0; i < arguments.Count; i++)
        {
            var argument = arguments[i];
            if (ArgumentsNamingAdapter.ContainsKey(argument))
            {
                // The token is replaced in place, so the flag indexes looked up later are
                // unchanged.
                arguments[i] = ArgumentsNamingAdapter[argument];
            }
        }

        return arguments;
    }

    private static async Task PostCommandAsync(string command)
    {
        using var httpClient = new HttpClient();
        // With no timeout, the client waits as long as the backend takes to answer.
        httpClient.Timeout = Timeout.InfiniteTimeSpan;
        var requestUri = new Uri($"http://{_ipAddress}:{_port}/api/oemtools/command");
        var content = new StringContent(command);
        var httpResponseMessage = await httpClient.PostAsync(requestUri, content);

        // A non-OK status is printed as a message rather than thrown, so Main's catch does not see
        // it.
        var responseText = httpResponseMessage.StatusCode.Equals(HttpStatusCode.OK) 
            ? await httpResponseMessage.Content.ReadAsStringAsync() 
            : $"Failed to post rawCommand, status code: \"{httpResponseMessage.StatusCode}\".";
        Console.WriteLine(responseText);
    }
}
