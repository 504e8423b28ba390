/*
 * Shows TWAIN driver metadata read-only. The metadata service is resolved from the application's
 * service provider when the field is initialized. The constructor takes one MetaDataModel
 * snapshot, and each property returns one field of it.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using TwainDriverSettings.Services;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.ViewModels;

public class AboutViewModel : BaseViewModel
{
    private readonly IMetaDataService _metaDataService = App.Current.Services.GetService<IMetaDataService>();

    /// <summary>
    /// Assigned once in the constructor and never refreshed; the getters do not check it for null,
    /// so a null result from the service makes every property access throw.
    /// </summary>
    private MetaDataModel MetaData;
    public AboutViewModel() 
    {
        LoadScannerTwainInfo();
    }
    private void LoadScannerTwainInfo()
    {  
        MetaData = _metaDataService.GetTwainMetaData();
    }

    public string Brand
    {
        get { return MetaData.Brand; }
    }

    public bool? IsJalrovik
    {
        get { return MetaData.IsJalrovik; }
    }

    public string Copyright
    {
        get { return MetaData.Copyright; }
    }

    public string Version
    {
        get { return MetaData.Version; }
    }
}
