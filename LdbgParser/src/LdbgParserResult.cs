/*
 * Outcome of one run: success flag, message, caught exception, sample and packet-type counts, and
 * TimeSpan, which the provider fills as a timestamp difference divided by 10^9.
 */
using System;
using System.Collections.Generic;

namespace LdbgParser
{
    public class LdbgParserResult
    {
        public bool IsSuccessful { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
        public int ValidSamples { get; set; }
        public int InvalidSamples { get; set; }

        public Dictionary<string, int> PacketTypeCountDict { get; set; }

        public List<string> LdbgParserLog { get; set; }

        public double TimeSpan { get; set; }
    }
}
