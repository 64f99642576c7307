/*
 * Parses a set of event log files in parallel through the WiFi event viewer service and returns
 * one parsing result per file that produced output or failed. Files that do not exist are skipped,
 * and exceptions are turned into failed results, not rethrown.
 */
using EventViewer.Core.API.Service.WiFi;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Dorvadex.DebugData.Parser.Core.Api.Data.File;
using Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.Data;

using Log = Logger.Core.Log;


namespace Dorvadex.DebugData.Parser.Core.Imp.Parsers.File.WiFi.EventViewer
{
  internal class WiFiEventViewerFileParser : IWiFiEventViewerFileParser
  {
    /// <summary>
    /// Wildcard search patterns for the two event log file extensions.
    /// </summary>
    internal static readonly string[] EventViewerFileExt = new string[]
    {
      "*.evtx",
      "*.evt"
    };

    private readonly IWiFiEventViewerService m_WiFiEventViewerService;
    private readonly IEnumerable<FileInfo> m_FileInfos;

    internal WiFiEventViewerFileParser( IWiFiEventViewerService wiFiEventViewerService,
                                        IEnumerable<FileInfo> eventViewerFiles )
    {
      m_WiFiEventViewerService = wiFiEventViewerService;
      m_FileInfos = eventViewerFiles;
    }

    public IEnumerable<IFileParsingResult> Parse()
    {
      // Empty input returns an empty sequence without starting the parallel loop.
      if ( !m_FileInfos.Any() )
      {
        return Enumerable.Empty<IFileParsingResult>();
      }

      // A concurrent bag because loop bodies add results at the same time; result order does not
      // follow input order.
      var retParsingResult = new ConcurrentBag<IFileParsingResult>();

      Parallel.ForEach( m_FileInfos.Where( info => info.Exists ).ToList(), info =>
      {
        try
        {
          Log.InternalLog.LogTrace( "Going to parse " + info.FullName + "..." );
          // A null return adds no result, yet success is still logged.
          FileInfo fi = m_WiFiEventViewerService.ParseEventViewerFile( info );
          if ( fi != null )
          {
            retParsingResult.Add( new FileParsingResult()
            {
              HasPassed = true,
              Message = "Successfully parsed " + info.FullName + ".",
              FilePath = fi.FullName
            } );
          }
          Log.InternalLog.LogTrace( "Successfully parsed " + info.FullName + "." );
        }
        catch ( Exception ex )
        {
          Log.InternalLog.LogError( ex.ToString() );
          // Failed results carry only the exception message and no file path.
          retParsingResult.Add( new FileParsingResult()
          {
            HasPassed = false,
            Message = ex.Message
          } );
        }
      } );

      return retParsingResult;
    }
  }
}
