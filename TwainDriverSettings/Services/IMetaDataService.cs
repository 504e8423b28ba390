/*
 * Supplies TWAIN metadata as a model and returns a brand string.
 */
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Services
{
    public interface IMetaDataService
    {
        MetaDataModel GetTwainMetaData();

        string ReturnBrand();
    }
}
