/*
 * Input for the HCI stream builder: opcode, configuration type and the values to encode.
 */
using HostCommandUiTypes.Api.Hci;
using Newtonsoft.Json;

namespace Prinerel.HostCommandService.Net.Data
{
  internal class HciCommandData
  {
    public ushort OpCode { get; set; } = 0x00;
    public byte ConfigType { get; set; } = 0x00;
    public CommandValues Values { get; set; }
  }
}
