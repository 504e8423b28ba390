using System.IO;

namespace TwainDriverSettings.Utilities
{
    /// <summary>
    /// Shared files live in Public Documents, private ones in the user's AppData; the model list,
    /// the TWAIN ini and the path setting ship in the Data folder beside the program.
    /// </summary>
    public static class FilePathsUtilities
    {
        private const string DriverFolder = "GARVIVEX";

        private static readonly string DataPath = Path.Combine(AppContext.BaseDirectory, "Data");

        public static readonly string SharedSubDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), DriverFolder) + Path.DirectorySeparatorChar;

        public static readonly string UserSpecificSubDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DriverFolder) + Path.DirectorySeparatorChar;

        public static readonly string SharedConfigurationFilePath = SharedSubDirectoryPath + "Scanners.ini";

        public static readonly string UserSpecificConfigurationFilePath = UserSpecificSubDirectoryPath + "Scanners.ini";

        public static readonly string ModelDataIniFilePath = Path.Combine(DataPath, "Models.ini");

        public static readonly string TwainIniFilePath = Path.Combine(DataPath, "Twain.ini");

        public static readonly string ConfigurationPathSettingFile = Path.Combine(DataPath, "PathSetting.ini");

        // Def file of scanner slot {0}.
        public const string InitialDefFile = "N_TWDEF{0}.ini";
    }
}
