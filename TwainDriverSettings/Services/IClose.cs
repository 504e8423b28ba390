/*
 * Exposes a settable Close delegate, so a caller can supply the closing action.
 */
namespace TwainDriverSettings.Services
{
    public interface IClose
    {
        Action Close { get; set; }
    }
}
