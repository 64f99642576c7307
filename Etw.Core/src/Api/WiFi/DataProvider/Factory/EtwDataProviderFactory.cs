using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Etw.Core.Api.Buffer;
using Etw.Core.WiFi.DataCollector.DataProvider;
using Etw.Core.WiFi.TypeFinder;

namespace Etw.Core.Api.WiFi.DataProvider.Factory
{
	/// <summary>
	/// A class which responsible for creating instances of <see cref="IEtwDataProvider"/>
	/// </summary>
	public class EtwDataProviderFactory : IEtwProviderFactory
	{		
		/// <summary>
		/// the instance of the factory
		/// </summary>
		private static readonly IEtwProviderFactory EtwProviderFactoryInstance;
		
		/// <summary>
		/// the sync object
		/// </summary>
		private static readonly string EtwDataProviderFactoryLock;

		/// <summary>
		/// the file name of the config
		/// </summary>
#pragma warning disable SA1214
		internal static readonly string EtwConfigFileName;
#pragma warning restore SA1214

		/// <summary>
		/// the static constructor
		/// </summary>
		static EtwDataProviderFactory()
		{
			EtwDataProviderFactoryLock = "EtwDataProviderFactory";
			EtwConfigFileName = "Etw.Core.dll.config";

			// Created eagerly, so deploying the config file runs once when the type is first
			// touched, and a failure surfaces as a type initialization error.
			EtwProviderFactoryInstance = new EtwDataProviderFactory();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EtwDataProviderFactory"/> class.
		/// </summary>
#pragma warning disable SA1202
		internal EtwDataProviderFactory()
#pragma warning restore SA1202
		{
			// The constructor throws when the config file cannot be placed, so no factory exists
			// without it.
			if (!DeployConfigFiles())
			{
				throw new Exception("Could not extract all embedded resource files.");
			}
		}

		/// <summary>
		/// Creates a new instance of <see cref="IEtwProviderFactory"/>
		/// </summary>
		/// <returns>The instance of <see cref="IEtwProviderFactory"/></returns>
		public static IEtwProviderFactory CreateNew()
		{
			return EtwProviderFactoryInstance;
		}

		/// <summary>
		/// A method which responsible for deploying config files
		/// </summary>
		/// <returns>A value indicating whether config files exist or not</returns>
		private static bool DeployConfigFiles()
		{
			// Candidate directories in order of preference; the loop always stops after the first,
			// so the calling assembly's directory is never consulted.
			var listOfFilesWriteLocations = new List<string>
			{
				AppDomain.CurrentDomain.BaseDirectory,
				Path.GetDirectoryName(Assembly.GetCallingAssembly().Location),
			};

			// The named mutex serializes config deployment across processes sharing this name;
			// when it already exists, the constructor waits until the holder releases it.
			var mutex = new Mutex(true, EtwDataProviderFactoryLock, out bool createdNew);
			if (!createdNew)
			{
				mutex.WaitOne();
			}

			var multipleLocationCreate = new List<bool>();
			foreach (var dirLocation in listOfFilesWriteLocations)
			{
				var fileLocation = Path.Combine(dirLocation, EtwConfigFileName);

				if (!File.Exists(fileLocation))
				{
					// The embedded resource name is the default namespace prefix plus the config
					// file name; writing only happens when the file is absent, so an existing
					// config is never overwritten.
					using (var stream = Assembly.GetCallingAssembly().GetManifestResourceStream("Etw.Core." + EtwConfigFileName))
					{
						using (var reader = new BinaryReader(stream))
						{
							using (var file = new FileStream(fileLocation, FileMode.OpenOrCreate))
							{
								using (var writer = new BinaryWriter(file))
								{
									writer.Write(reader.ReadBytes((int)stream.Length));
								}
							}
						}
					}

					// Success is judged by the file existing after the write, not by the byte
					// count written.
					multipleLocationCreate.Add(File.Exists(fileLocation));

					break;
				}
				else
				{
					multipleLocationCreate.Add(true);

					break;
				}
			}

			mutex.ReleaseMutex();
			mutex.Close();

			// Exactly one entry is added before the loop breaks, so this returns that entry's
			// value; an empty list would yield true.
			return multipleLocationCreate.All(b => b);
		}

		/// <inheritdoc />
		public IEtwDataProvider GetEtwDataProviderVersionFour(IEnumerable<IEtwBuffer> buffers)
		{
			return new EtwDataProvider(buffers, new GenericTypeFinder());
		}

		/// <inheritdoc />
		public IEtwDataProvider GetEtwDataProviderVersionFive(IEnumerable<IEtwBuffer> buffers)
		{
			return new EtwDataProvider(buffers, new VersionFiveTypeFinder());
		}

		/// <inheritdoc />
		public IEtwDataProvider GetEtwDataProviderVersionSix(IEnumerable<IEtwBuffer> buffers)
		{
			// check for version 7 supporting
			var buffersVersionSeven = buffers.Where(buffer => buffer.Version == (int)EtwHeaderSupportingDataVersions.EtwDataVersionSeven);
			// Version seven buffers win: if any are present, version six buffers in the same input
			// are ignored.
			if (buffersVersionSeven.Any())
			{
				return new RegionsEtwDataProvider<Api.WiFi.Data.FwData.VersionSeven.Tlv.FwTlvDataVersionSeven, Api.WiFi.Data.FwData.VersionSeven.Region.RegionEntryVersionSeven, Api.WiFi.Data.FwData.VersionSeven.Region.Header.FwRegionHeaderDataVersionSeven, Api.WiFi.Data.FwData.VersionSeven.Region.Chunk.FwDataChunkVersionSeven>(buffersVersionSeven, new GenericTypeFinder());
			}

			var buffersVersionSix = buffers.Where(buffer => buffer.Version == (int)EtwHeaderSupportingDataVersions.EtwDataVersionSix);
			if (buffersVersionSix.Any())
			{
				return new RegionsEtwDataProvider<Api.WiFi.Data.FwData.VersionSix.Tlv.FwTlvData, Api.WiFi.Data.FwData.VersionSix.Region.RegionEntry, Api.WiFi.Data.FwData.VersionSix.Region.Header.FwRegionHeaderData,Api.WiFi.Data.FwData.VersionSix.Region.Chunk.FwDataChunk>(buffersVersionSix, new GenericTypeFinder());
			}

			// Reached when no buffer is version six or seven, including an empty sequence.
			throw new NotSupportedException("Non supporting etw buffers version.");
		}
	}
}
