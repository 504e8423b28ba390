/*
 * Reads the TWAIN meta data ini file once, while the service is constructed, and fills a single
 * MetaDataModel from its [Version] section. GetTwainMetaData returns that same instance on each
 * call. The brand key chooses both the brand text and the boolean brand flag, while the year and
 * version keys are inserted into resource format strings.
 */
using IniParser;

using IniParser.Model;

using TwainDriverSettings.Models;
using TwainDriverSettings.Resources;
using TwainDriverSettings.Services;

namespace TwainDriverSettings.Service
{
    public class MetaDataService : IMetaDataService
    {
        private ConfigurationFileService ConfigurationFileServiceObject = new ConfigurationFileService();

        private IniData data;

        public MetaDataModel MetaData = new MetaDataModel();
        public MetaDataService() 
        { 
            Instantiate();
        }
        private bool Instantiate()
        {
            // Must come before InitializeMetaDataObject, because every helper it calls indexes
            // data.
            data = ConfigurationFileServiceObject.ReadTwainMetaData();

            InitializeMetaDataObject();

            return true;
        }
        private bool InitializeMetaDataObject()
        {
            MetaData.Brand = ReturnAppBrand();

            MetaData.Copyright = ReturnCopyright();

            MetaData.Version = ReturnVersion();

            MetaData.IsJalrovik = IsJalrovik();

            return true;
        }

        public MetaDataModel GetTwainMetaData()
        {
            return MetaData;
        }
        /// <summary>
        /// Unlike ReturnAppBrand, this fills the brand template's placeholder with a space, giving
        /// single-line text; any other brand value yields the generic driver text.
        /// </summary>
        public string ReturnBrand()
        {
            if (data["Version"]["brand"] == "Jalrovik")
            {
                return string.Format(Resource.JALROVIK_TWAIN_DRIVER, " ");
            }

            return Resource.TWAIN_DRIVER;
        }
        /// <summary>
        /// Fills the same placeholder with a newline, so the branded text stored in the model's
        /// Brand spans two lines.
        /// </summary>
        private string ReturnAppBrand()
        {
            if (data["Version"]["brand"] == "Jalrovik")
            {
                return string.Format(Resource.JALROVIK_TWAIN_DRIVER, "\n");
            }

            return Resource.TWAIN_DRIVER;
        }
        private bool IsJalrovik()
        {
            if (data["Version"]["brand"] == "Jalrovik")
            {
                return true;
            }

            return false;
        }
        private string ReturnCopyright()
        {
            return string.Format(Resource.COPYRIGHT, data["Version"]["year"]);
        }
        private string ReturnVersion()
        {
            return string.Format(Resource.VERSION, data["Version"]["version"]);
        } 
    }
}
