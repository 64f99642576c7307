/*
 * Turns an HciCommandData into an HCI command byte stream. The payload bytes come from the host
 * command stream builder, a header is filled in around them, and PropertySerializer turns the
 * assembled object into the returned bytes.
 */
using System;
using Newtonsoft.Json;
using WiFi.Core.Api.Serialization.Imp;
using Prinerel.HostCommandService.Net.Data;
using Prinerel.HostCommandService.Net.StreamBuilder;

namespace Prinerel.HostCommandService.Net.HciCommand.CommandStreamBuilder
{
  internal class HciCommandStreamBuilder : IHciCommandStreamBuilder
  {
    public static IHciCommandStreamBuilder CreateNew() => new HciCommandStreamBuilder();
       
    /// <summary>
    /// Command-type byte placed first in each packet this builder makes.
    /// </summary>
    private readonly byte HciCommandType = 0x01;

    private HciCommandStreamBuilder() { }

    private class HciCommandObject
    {
      public byte CommandType { get; set; }
      public UInt16 OpCode { get; set; }
      public byte Length { get; set; }
      public byte ConfigType { get; set; }
      public byte ConfigLength { get; set; }
      public byte[] ConfigurationBytes { get; set; }
    }

    public byte[] GetCommandStream(HciCommandData data)
    {
      // No values means nothing to encode, so callers get null rather than a header-only packet.
      if(data.Values == null)
      {
        return null;
      }

      var hostCommandStreamBuilder = HostCommandStreamBuilder.CreateNew();
      // Size is in bits and integer division drops a partial byte: size 20 gives 2. With size 24,
      // ConfigLength is 3 and Length is 5; both are cast to byte, so values above 255 wrap.
      uint byteLength = (data.Values.size/8);

      HciCommandObject hciCommandSerializationObject = new HciCommandObject()
      {
        CommandType = HciCommandType,
        OpCode = data.OpCode,
        Length = (byte)(byteLength + 2),
        ConfigType = data.ConfigType,
        ConfigLength = (byte)byteLength,
        ConfigurationBytes = hostCommandStreamBuilder.GetBytesFromCommandValues(data.Values)
      }; 

      PropertySerializer<HciCommandObject> serializer = new PropertySerializer<HciCommandObject>();

      return serializer.SerializeObjectToByteArray(hciCommandSerializationObject);
    }
  }
}
