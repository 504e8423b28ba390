/*
 * Pairs a scanner model name with its type, both plain strings.
 */
namespace TwainDriverSettings.Models;

public class ScannerModelModel
{
    public string Name { get; set; }
    public string Type { get; set; }
}
