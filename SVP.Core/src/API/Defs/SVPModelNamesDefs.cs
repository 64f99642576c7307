namespace SVP.Core.API.Defs
{
    /// <summary>
    /// These strings must match the ModelItem attribute names exactly, because the container looks
    /// items up by them; some classes use literal strings that must stay the same as these.
    /// </summary>
    public static class SVPModelNamesDefs
    {
        #region Items
        /// <summary>
        /// Model item SVPModel.
        /// </summary>
        public const string SVPModel = "SVPModel";

        #endregion

        /// <summary>
        /// Model item SVPBonsaiModel.
        /// </summary>
        public const string SVPBonsaiModel = "SVPBonsaiModel";

        /// <summary>
        /// Model item SVPModeFactory.
        /// </summary>
        public const string SVPModeFactory = "SVPModeFactory";

        /// <summary>
        /// Model item SVPDBGIToFile.
        /// </summary>
        public const string SVPDBGIToFile = "SVPDBGIToFile";


        #region Views
        /// <summary>
        /// Model item SVPView.
        /// </summary>
        public const string SVPView = "SVPView";

        /// <summary>
        /// Model item SVPControl.
        /// </summary>
        public const string SVPControl = "SVPControl";
        #endregion

        /// <summary>
        /// Model item SVPControlProvider.
        /// </summary>
        public const string SVPControlProvider = "SVPControlProvider";

        /// <summary>
        /// Model item SVPSequence.
        /// </summary>
        public const string SVPSequence = "SVPSequence";
    }
}
