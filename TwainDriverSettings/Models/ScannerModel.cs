/*
 * Holds one scanner's settings as strings, one property per registry key, and is passed between
 * dialogs inside messenger messages.
 */
namespace TwainDriverSettings.Models;

public class ScannerModel
{
    #region Origin Registry Keys

    public string Name { get; set; }
    public string Model { get; set; }
    public string Type { get; set; }
    public string DefFile { get; set; }
    public string LastScan { get; set; }
    public string ScanList { get; set; }
    public string Pos { get; set; }
    public string IsDefault { get; set; }
    public string Unit { get; set; }
    public string Ssl { get; set; }
    public string Address { get; set; }
    public string Auth { get; set; }
    public string Username { get; set; }
    public string Id { get; set; }
    public string Account { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// Both compression values start as "3" rather than null, so a new scanner carries them even if
    /// never set.
    /// </summary>
    public string Compression { get; set; } = "3";
    public string CompressionGray { get; set; } = "3";

    #endregion Origin Registry Keys

    #region Additional Registry Keys

    /// <summary>
    /// Kept apart from the original key set and start as null like the others.
    /// </summary>
    public string NewDirectory { get; set; }
    public string OldDirectory { get; set; }

    #endregion Additional Registry Keys
}
