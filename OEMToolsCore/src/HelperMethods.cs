using System.Text.RegularExpressions;

namespace OEMToolsCore;

/// <summary>
///     Load of helper static methods that can be used anywhere.
/// </summary>
public static class HelperMethods
{
    /// <summary>
    ///     Char that is used to separate arguments (=command args).
    /// </summary>
    private const char ARGUMENTS_SEPARATOR = ' ';

    /// <summary>
    ///     Format raw command by adding "-" for "--" arguments.
    ///     For example: This method fixes a situation where a string is sent with "-loadFiles" argument instead of "--loadFiles".
    /// </summary>
    /// <param name="command">Command to format.</param>
    /// <returns>Formatted string.</returns>
    public static string FormatCommand(string command)
    {
        // Matches a single dash followed by at least two word characters. "-loadFiles" becomes
        // "--loadFiles", while "-c" and "--about" stay unchanged because a one-letter short option
        // and a leading "--" both fail the pattern.
        var pattern = @"^-\w{2,}";

        // Splitting on single spaces means consecutive spaces produce empty tokens, which the
        // pattern leaves untouched.
        var args = command.Split(ARGUMENTS_SEPARATOR).Select(x => Regex.IsMatch(x, pattern) ? "-" + x : x);

        return string.Join(ARGUMENTS_SEPARATOR, args);
    }

    /// <summary>
    ///     Parse command to type <see cref="T" />.
    /// </summary>
    /// <typeparam name="T">Instance type.</typeparam>
    /// <param name="rawCommand">Raw command.</param>
    /// <returns>Parsed command if succeeded, otherwise, <c>null</c>.</returns>    
    public static T? ParseRawCommand<T>(string rawCommand) where T : class
    {
        return ParseCommand<T>(rawCommand.Split(ARGUMENTS_SEPARATOR));
    }

    /// <summary>
    ///     Parse args collection to type <see cref="T" />.
    /// </summary>
    /// <typeparam name="T">Instance type.</typeparam>
    /// <param name="args">Args to parse.</param>
    /// <returns>Parsed command if succeeded, otherwise, <c>null</c>.</returns>    
    public static T? ParseCommand<T>(IList<string> args) where T : class
    {
        // Each element is formatted on its own and passed on as is, so long options typed with one
        // dash still reach the parser as "--name", and an element that itself contains a space
        // stays a single argument.
        var formattedArgs = args.Select(FormatCommand);

        // Option names and enum values match regardless of case, and unknown arguments are ignored
        // rather than failing the parse.
        var result = new CommandLine.Parser(x =>
         {
             x.CaseSensitive = false;
             x.IgnoreUnknownArguments = true;
             x.CaseInsensitiveEnumValues = true;
         }).ParseArguments<T>(formattedArgs);

        // When parsing fails, Value stays at its default, so callers receive null.
        return result.Value;
    }

    /// <summary>
    /// Create a copy of a given type by serializing and deserializing it due to that the object contains a class that cannot be copied using the "AddRange" method
    /// </summary>
    /// <typeparam name="T">Type to clone.</typeparam>
    /// <param name="src">Instance to clone.</param>
    /// <returns>T type instance.</returns>
    public static T CreateCopy<T>(this T src) where T : new()
    {
        // A new serializer is built on every call.
        var cloner = new Cloner<T>();

        return cloner.Clone(src);
    }
}
