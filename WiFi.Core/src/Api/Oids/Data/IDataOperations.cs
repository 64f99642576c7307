namespace WiFi.Core.Api.Oids.Data
{
    /// <summary>
    /// Operations on a fixed data structure that is exchanged with the driver as raw bytes.
    /// </summary>
    public interface IDataOperations<TDataStructure>
    {

        /// <summary>
        ///     Clear struct
        /// </summary>
        /// <param name="dataLength"></param>
        void Clear(int dataLength = 0);

        /// <summary>
        ///     Copy data from struct to the current struct
        /// </summary>
        /// <param name="inpStruct"></param>
        void CopyFrom(IDataOperations<TDataStructure> inpStruct);

        /// <summary>
        ///     Copy data from current struct to another
        /// </summary>
        /// <param name="outStruct"></param>
        void CopyTo(IDataOperations<TDataStructure> outStruct);

        /// <summary>
        ///     Deserialize raw data to struct
        /// </summary>
        /// <param name="rawData"></param>
        void Deserialize(byte[] rawData);

        /// <summary>
        ///     Is struct equals to the current struct
        /// </summary>
        /// <param name="structToComapare"></param>
        /// <returns></returns>
        bool IsEqual(IDataOperations<TDataStructure> structToComapare);

        /// <summary>
        ///     Serialize current struct to raw data
        /// </summary>
        /// <param name="rawData"></param>
        void Serialize(out byte[] rawData);

       
    }
}
