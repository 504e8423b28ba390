/*
 * Kinds of action passed to DisplayConfirmation: deleting, or setting as default.
 */
namespace TwainDriverSettings.Messages
{
    public enum ConfirmType
    {
        DELETE,
        SETASDEFAULT
    }
}
