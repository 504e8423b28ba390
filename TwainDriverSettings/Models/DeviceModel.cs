using Newtonsoft.Json;

namespace TwainDriverSettings.Models;

/// <summary>
/// Members marked JsonIgnore are left out when this model is serialized with Newtonsoft.Json.
/// </summary>
public class DeviceModel
{
    #region Properties

    //Unique Name of the scanner model retrieved from device. This will be the default name displayed on the interface.
    public string Name { get; set; }

    //Full name returned as part of OID in the response for scanner name
    [JsonIgnore]
    public string FullName { get; set; }

    //IP address returned from OID in the device response
    [JsonIgnore]
    public string Address { get; set; }

    //Scanner hardware name
    public string HardwareId { get; set; }

    /// <summary>
    /// Must be non-null before CleanSeries is read. For example, "AB_12-3" becomes "AB 12.3".
    /// </summary>
    public string Series { get; set; }

    public string HostName { get; set; }

    //Identify if the scanner replies to the twain network detection
    [JsonIgnore]
    public bool? IsDeviceTwainNetwork { get; set; }

    //Identify if the scanner supports wifi direct
    [JsonIgnore]
    public bool? IsWifiSupported { get; set; }

    //Identify if the scanner supports Easy Setup using UPNP
    [JsonIgnore]
    public bool? IsEasySetupSupported { get; set; }

    public string Image { get; set; }

    public string ConnectionTypeImage { get; set; }

    //Values supported, [WiFiDirect, Infrastructure, Mac, Ethernet, USB]
    public string ConnectionType { get; set; }

    //Serial number of the device
    public string SerialNumber { get; set; }

    //Clean series replacing underscore ( _ ) with space and dash ( - ) with period ( . )
    [JsonIgnore]
    public string CleanSeries => Series.Replace('_', ' ').Replace('-', '.');

    /// <summary>
    /// Name must be set before this is read. For example, "X200 (J)" gives true and "X200" gives
    /// false.
    /// </summary>
    [JsonIgnore]
    public bool? IsJapanese => Name.EndsWith("(J)");

    public string MacAddress { get; set; }
    #endregion
}
