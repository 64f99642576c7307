using System;
using System.ComponentModel;
using Mvc.Core.Implementation.Container;
using SVP.Core;
using SVP.Core.API.Contracts;
using SVP.Core.API.Defs;

namespace SvpCore.Example
{
    /// <summary>
    /// Example of SVP.Core (019) through Mvc.Core's container: arms the DBGI capture of the SVP
    /// board, reads it and writes it to a text file, then writes and reads back board memory.
    /// Usage: SVP_DBGI_CAPTURE_FILE=capture.bin dotnet run --project examples/SvpCore -- out/dbgi.txt
    /// (the FTD2XX_NET stand-in attaches the board while SVP_DBGI_CAPTURE_FILE is set).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: SvpCore.Example <DBGI output text file>");
                return 1;
            }

            using (var container = MvcItemContainer.CreateNew())
            {
                var controlProvider = container.GetModelItem<ISVPControlProvider>(SVPModelNamesDefs.SVPControlProvider);
                controlProvider.ConfigureDBGI(SVPModeDefinitions.Bonsai);
                var buffer = controlProvider.ReadDBGI(SVPModeDefinitions.Bonsai);
                if (buffer == null)
                {
                    Console.WriteLine("No DBGI capture: no SVP board found, or its capture is empty.");
                    return 2;
                }

                Console.WriteLine($"DBGI: {buffer.Length} bytes");
                try
                {
                    controlProvider.OutputDBGI(args[0]);
                }
                catch (Win32Exception e)
                {
                    // The file is written first; the folder is then shown with Explorer.exe (Windows).
                    Console.WriteLine($"Explorer not started: {e.Message}");
                }

                Console.WriteLine($"Written: {args[0]}");

                var model = container.GetModelItem<ISVPModel>(SVPModelNamesDefs.SVPModel);
                if (model.OpenDevice(SVPModeDefinitions.Bonsai))
                {
                    var written = new byte[] { 0xDE, 0xAD, 0xBE, 0xEF };
                    var read = new byte[4];
                    var ok = model.WriteMemory(0x10000, 4, written, SVPModeDefinitions.Bonsai)
                             && model.ReadMemory(0x10000, 4, read, SVPModeDefinitions.Bonsai);
                    Console.WriteLine($"Memory 0x10000: {(ok ? BitConverter.ToString(read) : "failed")}");
                    model.CloseDevice(SVPModeDefinitions.Bonsai);
                }
            }

            return 0;
        }
    }
}
