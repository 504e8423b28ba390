/*
 * Reads and writes IniParser IniData for several stores: public-document and app-data files, named
 * TWAIN definition files in shared or per-user form, and a configuration path file. Model and
 * TWAIN metadata have reads but no writes.
 */
using IniParser.Model;

namespace TwainDriverSettings.Services
{
    public interface IConfigurationFileService
    {
        IniData ReadPublicDocumentData();

        IniData ReadAppDataData();

        IniData ReadModelData();

        IniData ReadTwainMetaData();

        void WriteAppData(IniData data);

        void WritePublicDocument(IniData data);

        IniData ReadSharedTwainDefFileData(string fileName);

        IniData ReadUserSpecificTwainDefFileData(string fileName);

        void WriteSharedTwainDefFileData(string fileName, IniData data);

        void WriteUserSpecificTwainDefFileData(string fileName, IniData data);

        IniData ReadConfigurationPathSettingFile();

        /// <summary>
        /// Unlike the other writes, this one reports its outcome as a bool.
        /// </summary>
        bool WriteConfigurationPathSettingFile(IniData data);
    }
}
