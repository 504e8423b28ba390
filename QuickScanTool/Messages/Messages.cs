/*
 * Defines what view models exchange through the MVVM Light default messenger: plain action values
 * sent as they are, and three small message classes that each carry a profile name. The static
 * helpers wrap some of these sends, so a sender needs no messenger reference of its own. The
 * messenger delivers by type, so an enum value or a message object reaches only the listeners
 * registered for that type.
 */
using GalaSoft.MvvmLight.Messaging;

namespace QuickScanTool.Messages
{
    /// <summary>
    /// Actions sent through the default <see cref="Messenger"/> as they are.
    /// </summary>
    public enum GenericActionMessage
    {
        STARTSCAN, STARTPREVIEW, WINDOWCLOSING, RELOADPROFILE, ADDNEWPROFILE, SAVEPROFILE, SAVEASPROFILE,
        HASCHANGESINPROFILE, NOCHANGESINPROFILE, FULLSLOTPROFILE, VACANTSLOTPROFILE,
        PREVIEWENABLE, PREVIEWDISABLE, PROFILELOADED, REFRESHPROFILES
    }

    public class SetSelectedProfileMessage
    {
        public string ProfileName { get; }

        public SetSelectedProfileMessage(string profileName)
        {
            ProfileName = profileName;
        }
    }

    public class SetFavoriteProfileMessage
    {
        public string ProfileName { get; }

        public SetFavoriteProfileMessage(string profileName)
        {
            ProfileName = profileName;
        }
    }

    public class AddProfileMessage
    {
        public string ProfileName { get; }

        public AddProfileMessage(string profileName)
        {
            ProfileName = profileName;
        }
    }

    /// <summary>
    /// Each helper sends on the default messenger, so a receiver must have registered there for
    /// GenericActionMessage or for the message class to get it.
    /// </summary>
    public static class CommonMessages
    {
        public static void SendPreviewEnable() => Messenger.Default.Send(GenericActionMessage.PREVIEWENABLE);

        public static void SendPreviewDisable() => Messenger.Default.Send(GenericActionMessage.PREVIEWDISABLE);

        public static void SendProfileLoadedMessage() => Messenger.Default.Send(GenericActionMessage.PROFILELOADED);

        public static void SendRefreshProfilesMessage() => Messenger.Default.Send(GenericActionMessage.REFRESHPROFILES);

        public static void SendSetSelectedProfileMessage(string profileName) => Messenger.Default.Send(new SetSelectedProfileMessage(profileName));

        public static void SendSetFavoriteProfileMessage(string profileName) => Messenger.Default.Send(new SetFavoriteProfileMessage(profileName));
    }
}
