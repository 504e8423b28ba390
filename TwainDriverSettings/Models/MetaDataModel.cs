namespace TwainDriverSettings.Models;

/// <summary>
/// A plain data holder. Its strings and IsJalrovik stay null until set.
/// </summary>
public class MetaDataModel
{
    public string Brand { get; set; }
    public string Version { get; set; }
    public string Copyright { get; set; }
    public bool? IsJalrovik { get; set; }
    public string FullName { get; set; }
    public string BackGroundImage { get; set; }
}
