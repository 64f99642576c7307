/*
 * Public entry point that routes a configuration to the matching flow by ParsingMode. For Mfuart
 * and Auxiliary it first inserts a tag into the output file name, which changes the caller's
 * configuration object. The batch Run screens out unusable configurations, runs the rest
 * concurrently on the thread pool and waits for all of them. It returns rejected entries first,
 * then accepted ones in input order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LdbgParser
{
  public class LdbgParserImp
  {
    /// <summary>
    /// Appends tag to the text before the first dot of the file name and keeps the directory, e.g.
    /// C:\out\trace.v2.log with _mfu gives C:\out\trace_mfu.v2.log. A name with no directory part
    /// gets an empty directory and comes back unchanged apart from the tag.
    /// </summary>
    private string SetFileName(string fileName, string tag)
    {
        string fileNameWithoutPath = Path.GetFileName(fileName);
        string[] fileNameParts = fileNameWithoutPath.Split('.');
        fileNameParts[0] = fileNameParts[0] + tag;
        var parts = string.Join(".", fileNameParts);
            var dirName = Path.GetDirectoryName(fileName);
      return Path.Combine(dirName , parts);

    }

    /// <summary>
    /// Checks for a null config, then a missing ParsingMode, then a missing OutputFile. The first
    /// failing check adds a failed result with its message, and that config is dropped.
    /// </summary>
    private List<ContextConfiguration> FilterConfigurations(List<ContextConfiguration> contextConfigurations, out List<Tuple<ContextConfiguration, LdbgParserResult>> results)
    {
      results = new List<Tuple<ContextConfiguration, LdbgParserResult>>();
      var configurations = new List<ContextConfiguration>();

      foreach (var config in contextConfigurations)
      {
        if (config == null)
        {
          results.Add(new Tuple<ContextConfiguration, LdbgParserResult>(null, new LdbgParserResult { IsSuccessful = false, Message = "Configuration is null" }));
          continue;
        }
        if (config.ParsingMode == null)
        {
          results.Add(new Tuple<ContextConfiguration, LdbgParserResult>(config, 
            new LdbgParserResult { IsSuccessful = false, Message = "No parsing core" }));
          continue;
        }
        if (config.OutputFile == null)
        {
          results.Add(new Tuple<ContextConfiguration, LdbgParserResult>(config, new LdbgParserResult { IsSuccessful = false, Message = "No output file" })); 
          continue;
        }

        configurations.Add(config);
      }

      return configurations; 
    }

    /// <summary>
    /// An unrecognised ParsingMode leaves the result null and yields IsSuccessful = false with no
    /// message. Because OutputFile is rewritten in place, running the same config twice adds the
    /// tag twice.
    /// </summary>
    public LdbgParserResult Run(ContextConfiguration config)
    {
      LdbgParserFlow flow = new LdbgParserFlow();
      LdbgParserResult ldbgParserResult = null;

        if (config.ParsingMode == LdbgParserCores.Wifi)
        {
            ldbgParserResult = flow.RunWifiFlow(config);
        }       
        else if (config.ParsingMode == LdbgParserCores.Mfuart)
        {
            config.OutputFile = SetFileName(config.OutputFile, "_mfu");
            ldbgParserResult = flow.RunMfuartFlow(config);
        }
        else if (config.ParsingMode == LdbgParserCores.Auxiliary)
        {
            config.OutputFile = SetFileName(config.OutputFile, "_aux");
            ldbgParserResult = flow.RunAuxiliaryFlow(config);
        }

      return ldbgParserResult ?? new LdbgParserResult() { IsSuccessful = false };
    }

    /// <summary>
    /// Same routing as Run but to the JSON flows, whose exceptions are not caught here.
    /// </summary>
    public LdbgParserResult RunJson(ContextConfiguration config)
    {
      LdbgParserFlow flow = new LdbgParserFlow();
      LdbgParserResult ldbgParserResult = null;

      if (config.ParsingMode == LdbgParserCores.Wifi)
      {
          ldbgParserResult = flow.RunWifiJsonFlow(config);
      }
      else if (config.ParsingMode == LdbgParserCores.Mfuart)
      {
          config.OutputFile = SetFileName(config.OutputFile, "_mfu");
          ldbgParserResult = flow.RunMfuartJsonFlow(config);
      }
      else if (config.ParsingMode == LdbgParserCores.Auxiliary)
      {
          config.OutputFile = SetFileName(config.OutputFile, "_aux");
          ldbgParserResult = flow.RunAuxiliaryJsonFlow(config);
      }

      return ldbgParserResult ?? new LdbgParserResult() { IsSuccessful = false };
    }

    public List<Tuple<ContextConfiguration, LdbgParserResult>> Run(IEnumerable<ContextConfiguration> contextConfigurations)
    {
      var tasks = new List<Task<Tuple<ContextConfiguration, LdbgParserResult>>>();

      // results already holds the rejected configurations, so accepted ones are appended after
      // them.
      contextConfigurations = FilterConfigurations(contextConfigurations.ToList(), out var results);
      foreach (var config in contextConfigurations)
      {
        Task<Tuple<ContextConfiguration, LdbgParserResult>> task = Task.Run(
          () =>
          {
            // Catching inside the task keeps it from faulting, so WaitAll does not throw and every
            // Result is readable.
            try
            {
              var ldbgParserResult = Run(config);
              return new Tuple<ContextConfiguration, LdbgParserResult>(config, ldbgParserResult);
            }
            catch (Exception ex)
            {
              return new Tuple<ContextConfiguration, LdbgParserResult>(config, 
                new LdbgParserResult{IsSuccessful = false, Exception = ex});
            }
          });
        tasks.Add(task);
      }

      Task.WaitAll(tasks.Cast<Task>().ToArray());
      results.AddRange(tasks.Select(x => x.Result));
      return results;
    }
  }
}
