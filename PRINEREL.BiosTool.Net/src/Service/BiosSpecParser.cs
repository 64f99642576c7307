/*
 * Deserializes a JSON spec into BiosConf with MissingMemberHandling.Error, so a property with no
 * matching member fails the parse. Any failure is rethrown as a plain Exception that carries only
 * the message with a "Parser Error: " prefix, without the original as inner exception.
 */
using System;
using Newtonsoft.Json;
using PRINEREL.BiosTool.Net.Data;
using Newtonsoft.Json.Converters;

namespace PRINEREL.BiosTool.Net.Service
{
    internal class BiosSpecParser : IBiosSpecParser
    {
        public BiosConf ParseSpecFile(string specJson)
        {
            BiosConf biosConf;
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
            {
                MissingMemberHandling = MissingMemberHandling.Error
            };
            try
            {
                biosConf = JsonConvert.DeserializeObject<BiosConf>(specJson, jsonSettings);
            }
            catch (Exception e)
            {
                throw new Exception("Parser Error: " + e.Message);
            }
            return biosConf;
        }
    }
}
