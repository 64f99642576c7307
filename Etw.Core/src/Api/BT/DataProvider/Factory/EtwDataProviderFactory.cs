/*
 * Holds one factory instance, created by the static constructor. Building that instance first
 * copies an embedded config file next to the application and throws if the copy fails. Copying is
 * guarded by a named mutex so that processes using this library do not write the file at the same
 * time. The factory then builds a data provider over the given ETW buffers with a generic type
 * finder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Etw.Core.Api.BT.Data.FwData.General;
using Etw.Core.Api.BT.Data.FwData.General.Attributes;
using Etw.Core.Api.Buffer;
using Etw.Core.BT.DataCollector.DataProvider;
using Etw.Core.BT.TypeFinder;

namespace Etw.Core.Api.BT.DataProvider.Factory
{
    public class EtwDataProviderFactory : IEtwProviderFactory
    {
        private static readonly IEtwProviderFactory EtwProviderFactoryInstance;
        /// <summary>
        /// Name of the system-wide mutex; any process that creates a mutex with this name shares
        /// the same lock.
        /// </summary>
        private static readonly string EtwDataProviderFactoryLock = "EtwDataProviderFactory";

        internal static readonly string EtwConfigFileName = "Etw.Core.dll.config";

        static EtwDataProviderFactory()
        {
            EtwProviderFactoryInstance = new EtwDataProviderFactory();
        }

        internal EtwDataProviderFactory()
        {
            // This constructor runs inside the static constructor, so the exception reaches
            // callers of CreateNew as a TypeInitializationException.
            if (!DeployConfigFiles())
            {
                throw new Exception("Could not extract all embedded resource files.");
            }
        }

        public static IEtwProviderFactory CreateNew()
        {
            return EtwProviderFactoryInstance;
        }

        private static bool DeployConfigFiles()
        {
            List<string> configDirectories = new List<string>();

            // Directory of where Yoyo assembly/dlls is (required for specflow)
            configDirectories.Add(AppDomain.CurrentDomain.BaseDirectory);

            // Fallback to CI directory of calling assembly (required for appconfig)
            configDirectories.Add(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location));

            // lock initial if it's exist and also lock if not...
            Mutex mtx = new Mutex(true, EtwDataProviderFactoryLock, out var createdNew);
            // The mutex is requested as initially owned; when it already existed that ownership is
            // not granted, so the thread waits until the other holder releases it.
            if (!createdNew)
            {
                mtx.WaitOne();
            }

            List<bool> returnResult = new List<bool>();

            // Extract Embedded resource - config files to directories
            foreach (var targetExistConfigDirectory in configDirectories)
            {
                var dstLocation = Path.Combine(targetExistConfigDirectory, EtwConfigFileName);

                // if file already exist at this location, we don't need to re-write the file...
                if (File.Exists(dstLocation))
                {
                    returnResult.Add(true);
                    break;
                }

                // Reads the embedded resource Etw.Core.Etw.Core.dll.config in full and writes all
                // its bytes to the destination.
                using (var reader = Assembly.GetCallingAssembly().GetManifestResourceStream($"Etw.Core.{EtwConfigFileName}"))
                {
                    using (var bin = new BinaryReader(reader))
                        using (var fileStream = new FileStream(dstLocation, FileMode.OpenOrCreate))
                            using (var writer = new BinaryWriter(fileStream))
                            {
                                // Copy embedded stream data to destinations
                                writer.Write(bin.ReadBytes((int)reader.Length));
                            }
                }

                returnResult.Add(File.Exists(dstLocation));
                break;
            }

            // Releasing and closing here lets the next waiting process go ahead.
            mtx.ReleaseMutex();
            mtx.Close();
            return returnResult.All(b => b);
        }

        public IEtwDataProvider GetEtwDataProviderVersionFour(IEnumerable<IEtwBuffer> buffers)
        {
            return new EtwDataProvider(buffers, new GenericTypeFinder());
        }
    }
}
