/*
 * Loads the NIC lookup tables from NicsDatabase.xml into in-memory dictionaries and a list. The
 * constructor first makes sure a copy of the file exists on disk. If it must write one from an
 * embedded resource, it does so under a named mutex so concurrent callers do not write at the same
 * time. It then deserializes the file through NicsDataBaseBuilder and copies each section into the
 * lookups. The chosen path lives in a static field shared by all instances, and NicIdentifier only
 * reads the filled tables afterwards.
 */
namespace NicIdentification.Imp.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Xml.Serialization;

    internal class NicsDatabase
    {
        /// <summary>
        /// Serves both as the file name on disk and as the suffix of the embedded resource name,
        /// NicIdentification.NicsDatabase.xml.
        /// </summary>
        internal static readonly string NicsDatabaseFileName = "NicsDatabase.xml";

        private static readonly string NicsDatabaseLockName = "NicsDatabase";

        /// <summary>
        /// Set by DeployDatabaseFile to the first usable candidate. If no candidate works it can
        /// stay null, and the constructor then throws FileNotFoundException because
        /// File.Exists(null) returns false.
        /// </summary>
        private static string NicsDatabaseFilePath;

        internal List<string> BuildNames { get; } = new List<string>();

        internal Dictionary<string, string> ProductNumberInInfToBuildName { get; } = new Dictionary<string, string>();

        internal Dictionary<int, string> HwTypeToHwName { get; } = new Dictionary<int, string>();

        internal Dictionary<int, string> HwTypeToJacketHwName { get; } = new Dictionary<int, string>();

        /// <summary>
        /// These entries are fixed in code, not read from the XML. Keys are plain ints compared
        /// with BuildMetadata.HwType, so 32 matches a HwType of 0x20. For these types NicIdentifier
        /// leaves the RF part out of build names.
        /// </summary>
        internal Dictionary<int, string> NoRfSearchNeeded { get; } = new Dictionary<int, string>
        {
            { 32, "Lightning" },
            { 20, "Wilkins2" },
            { 22, "Wilkins1" },
            { 33, "Stone" },
            { 34, "Sandy" },
            { 35, "Windstorm" }
        };

        internal Dictionary<int, string> BuildTypeIdToName { get; } = new Dictionary<int, string>();

        internal Dictionary<int, string> RfIdToRfName { get; } = new Dictionary<int, string>();

        internal Dictionary<int, string> CdbRfIdToRfName { get; } = new Dictionary<int, string>();

        internal NicsDatabase()
        {
            // Must run first because it sets NicsDatabaseFilePath, which the check and the read
            // below depend on.
            DeployDatabaseFile();
            if (!File.Exists(NicsDatabaseFilePath))
            {
                throw new FileNotFoundException("Could not locate NicsDatabase.xml");
            }

            // Each Init step below walks one builder section. A non-hex Id makes Convert throw
            // FormatException and aborts the whole load.
            using (var fs = new FileStream(NicsDatabaseFilePath, FileMode.Open, FileAccess.Read))
            {
                var serializer = new XmlSerializer(typeof(NicsDataBaseBuilder), null, null, null, null, Path.GetDirectoryName(NicsDatabaseFilePath));
                NicsDataBaseBuilder builder = (NicsDataBaseBuilder)serializer.Deserialize(fs);
                this.InitHwTypeToHwName(builder);
                this.InitRfIdToRfName(builder);
                this.InitBuildTypeIdToName(builder);
                this.InitProductNumberInInfToBuildName(builder);
                this.InitBuildNames(builder);
            }
        }

        /// <summary>
        /// The first candidate directory that holds the file or accepts writing it is used.
        /// If the file is absent, it is written out from the embedded resource.
        /// </summary>
        private static void DeployDatabaseFile()
        {
            List<string> databasePossibleLocations = new List<string> { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) };

            // create mutex in case several NICs are identified simultaneously
            bool created;
            // With initiallyOwned true, a created value of true means this call already owns the
            // mutex. When the mutex already existed, ownership is taken by the wait below.
            Mutex mutex = new Mutex(true, NicsDatabaseLockName, out created);

            // if lock was not created - lock this scope for other NICs. other NICs will wait for winner
            if (!created)
            {
                mutex.WaitOne();
            }

            try
            {
                // try to locate DB on:
                //      1. current application path
                //      2. calling assembly's directory
                foreach (string dbLoc in databasePossibleLocations)
                {
                    string dbFile = Path.Combine(dbLoc, NicsDatabaseFileName);

                    // An existing file is used as it is and is not rewritten from the resource.
                    if (!File.Exists(dbFile))
                    {
                        try
                        {
                            // Any IO or access error here, such as an unwritable directory, moves
                            // on to the next candidate instead of failing.
                            using (Stream resReader = Assembly.GetCallingAssembly().GetManifestResourceStream($"{nameof(NicIdentification)}.{NicsDatabaseFileName}"))
                            using (BinaryReader reader = new BinaryReader(resReader))
                            using (FileStream fileStream = new FileStream(dbFile, FileMode.OpenOrCreate))
                            using (BinaryWriter writer = new BinaryWriter(fileStream))
                            {
                                writer.Write(reader.ReadBytes((int)resReader.Length));
                            }
                        }
                        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                        {
                            continue;
                        }
                    }

                    // Reached when the file already existed or was just written; the loop stops at
                    // the first such candidate.
                    NicsDatabaseFilePath = dbFile;
                    break;
                }
            }
            finally
            {
                // This release runs even if any step above throws.
                mutex.ReleaseMutex();
                mutex.Dispose();
            }
        }

        private void InitHwTypeToHwName(NicsDataBaseBuilder builder)
        {
            foreach (var hw in builder.HwTypeToHwName.Hw)
            {
                // Ids are hex strings, so "1A" becomes 26.
                int index = Convert.ToInt32(hw.Id, 16);
                // Indexer assignment means a repeated Id overwrites the earlier names, so the last
                // entry in the file wins.
                this.HwTypeToHwName[index] = hw.Name;
                this.HwTypeToJacketHwName[index] = hw.JacketName;
            }
        }

        private void InitRfIdToRfName(NicsDataBaseBuilder builder)
        {
            foreach (var rf in builder.RfIdToRfName.Rf)
            {
                // Uses the same hex parsing and last-entry-wins rule as the hardware table. The
                // CDB map shares its keys with the plain map.
                int index = Convert.ToInt32(rf.Id, 16);
                this.RfIdToRfName[index] = rf.Name;
                this.CdbRfIdToRfName[index] = rf.CdbName;
            }
        }

        private void InitBuildTypeIdToName(NicsDataBaseBuilder builder)
        {
            foreach (var type in builder.BuildTypeIdToName.BuildType)
            {
                int index = Convert.ToInt32(type.Id, 16);
                // Unlike the hardware and RF tables, this keeps the first entry for a repeated Id
                // and ignores later ones.
                if (!this.BuildTypeIdToName.ContainsKey(index))
                {
                    this.BuildTypeIdToName.Add(index, type.Name);
                }
            }
        }

        private void InitProductNumberInInfToBuildName(NicsDataBaseBuilder builder)
        {
            foreach (var product in builder.ProductNumberInInfToBuildName.Product)
            {
                // The first entry wins for a repeated product number. Keys are compared as exact
                // strings.
                if (!this.ProductNumberInInfToBuildName.ContainsKey(product.Number))
                {
                    this.ProductNumberInInfToBuildName.Add(product.Number, product.BuildName);
                }
            }
        }

        private void InitBuildNames(NicsDataBaseBuilder builder)
        {
            // Copied in file order without removing duplicates. NicIdentifier checks composed
            // build names against this list.
            foreach (string buildName in builder.BuildNames.BuildName)
            {
                this.BuildNames.Add(buildName);
            }
        }
    }
}
