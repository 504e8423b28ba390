/*
 * Reads and writes the application's ini files with IniParser, each call creating its own parser.
 * Read methods return the parsed IniData and also store it in the data field. The shared,
 * per-user, model and meta data reads show a warning box and return null when parsing fails, while
 * the others let exceptions through. Every write is followed by RemoveBOM, which rewrites the file
 * as UTF-8 without a byte order mark.
 */
using IniParser;

using IniParser.Model;

using System;
using System.IO;
using System.Text;
using System.Windows;

using TwainDriverSettings.Utilities;

namespace TwainDriverSettings.Services
{
    /// <summary>
    /// Reads and Writes the ini configuration files.
    /// </summary>
    public class ConfigurationFileService : IConfigurationFileService
    {
        /// <summary>
        /// Holds the result of the most recent read. The write methods take a parameter of the same
        /// name that hides it, so writes leave it unchanged.
        /// </summary>
        private IniData data;

        public IniData ReadConfigurationPathSettingFile() 
        {
            var configfileParser = new FileIniDataParser();

            data = configfileParser.ReadFile(FilePathsUtilities.ConfigurationPathSettingFile);

            return data; 
        }
        public bool WriteConfigurationPathSettingFile(IniData data)
        {
            var configfileParser = new FileIniDataParser();

            configfileParser.WriteFile(FilePathsUtilities.ConfigurationPathSettingFile, data);

            RemoveBOM(FilePathsUtilities.ConfigurationPathSettingFile);

            return true;
        }
        public IniData ReadPublicDocumentData()
        {
            var configfileparser = new FileIniDataParser();

            try
            {
                data = configfileparser.ReadFile(FilePathsUtilities.SharedConfigurationFilePath);

                return data;
            }

            catch 
            {
                // The message box is modal, so the caller receives null only after the user
                // dismisses the warning.
                MessageBox.Show("Cannot Read Public Document Data", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                data = null;

                return  data; 
            }
        }
        /// <summary>
        /// If the per-user file does not exist, its folder and file are created and seeded with a
        /// [Setting] section (Type and DefaultUse empty, RegNum "0"). The scanner code therefore
        /// finds a RegNum to parse and an empty scanner list on first use.
        /// </summary>
        public IniData ReadAppDataData()
        {
            var configfileparser = new FileIniDataParser();

            if (!File.Exists(FilePathsUtilities.UserSpecificConfigurationFilePath))
            {
                Directory.CreateDirectory(FilePathsUtilities.UserSpecificSubDirectoryPath);

                using (File.Create(FilePathsUtilities.UserSpecificConfigurationFilePath)) { }

                data = new IniData();

                data["Setting"]["Type"] = "";

                data["Setting"]["DefaultUse"] = "";

                data["Setting"]["RegNum"] = "0";

                configfileparser.WriteFile(FilePathsUtilities.UserSpecificConfigurationFilePath, data);

                RemoveBOM(FilePathsUtilities.UserSpecificConfigurationFilePath);
            }

            try
            {
                data = configfileparser.ReadFile(FilePathsUtilities.UserSpecificConfigurationFilePath);

                return data;
            }

            catch
            {
                MessageBox.Show("Cannot Read AppData Data", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                data = null;

                return data;
            }
        }
        public IniData ReadModelData() 
        {
            var configfileparser = new FileIniDataParser();

            try
            {
                data = configfileparser.ReadFile(FilePathsUtilities.ModelDataIniFilePath);

                return data;
            }

            catch
            {
                MessageBox.Show("Cannot Read Model Data", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                data = null;

                return data;
            }
        }
        public IniData ReadTwainMetaData()
        {

            var configfileparser = new FileIniDataParser();

            try
            {
                data = configfileparser.ReadFile(FilePathsUtilities.TwainIniFilePath);

                return data;
            }

            catch
            {
                MessageBox.Show("Cannot Read TWAIN Meta Data", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                data = null;

                return data;
            }
        }
        public void WritePublicDocument(IniData data)
        {
            var configfileparser = new FileIniDataParser();

            configfileparser.WriteFile(FilePathsUtilities.SharedConfigurationFilePath, data);

            RemoveBOM(FilePathsUtilities.SharedConfigurationFilePath);
        }
        public void WriteAppData(IniData data)
        {
            var configfileparser = new FileIniDataParser();

            configfileparser.WriteFile(FilePathsUtilities.UserSpecificConfigurationFilePath, data);

            RemoveBOM(FilePathsUtilities.UserSpecificConfigurationFilePath);
        }
        /// <summary>
        /// The path argument is concatenated directly to the shared definition folder path. There
        /// is no catch here, so parse failures reach the caller.
        /// </summary>
        public IniData ReadSharedTwainDefFileData(string path)
        {
            var twaindeffileparser = new FileIniDataParser();

            data = twaindeffileparser.ReadFile(FilePathsUtilities.SharedSubDirectoryPath + path);

            return data;
        }

        public IniData ReadUserSpecificTwainDefFileData(string path)
        {   
            var twaindeffileparser = new FileIniDataParser();

            data = twaindeffileparser.ReadFile(FilePathsUtilities.UserSpecificSubDirectoryPath + path);

            return data;
        }

        public void WriteSharedTwainDefFileData(string path, IniData data)
        {
            var twaindeffileparser = new FileIniDataParser();

            twaindeffileparser.WriteFile(FilePathsUtilities.SharedSubDirectoryPath + path, data);

            RemoveBOM(FilePathsUtilities.SharedSubDirectoryPath + path);
        }

        /// <summary>
        /// Works the same as the shared writer but under the per-user definition folder. The path
        /// is the name ScannerService builds from the slot number.
        /// </summary>
        public void WriteUserSpecificTwainDefFileData(string path, IniData data)
        {
            var twaindeffileparser = new FileIniDataParser();

            twaindeffileparser.WriteFile(FilePathsUtilities.UserSpecificSubDirectoryPath + path, data);

            RemoveBOM(FilePathsUtilities.UserSpecificSubDirectoryPath + path);
        }

        /// <summary>
        /// Removes the BOM from an ini file so that it is encoded in UTF8 without BOM.
        /// </summary>
        public bool RemoveBOM(string filePath)
        {


            string content;

            using (var reader = new StreamReader(filePath, Encoding.UTF8))
            {
                content = reader.ReadToEnd();
            }

            // A leading U+FEFF left in the text is dropped; an empty file passes through
            // unchanged.
            if (content.Length > 0 && content[0] == '\uFEFF')
            {
                content = content[1..];
            }

            // The temporary file sits beside the file, so a per-user file needs only its own folder.
            string temp = Path.Combine(Path.GetDirectoryName(filePath), "plchldr.ini");

            // File.WriteAllText without an encoding writes UTF-8 with no byte order mark. The
            // original is then deleted and the temporary file moved into its place.
            File.WriteAllText(temp, content);

            File.Delete(filePath);

            File.Move(temp, filePath);

            return false;
        }
    }
}
