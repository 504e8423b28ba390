using QuickScanToolModels.Profile;
using System.Collections.Generic;

namespace QuickScanToolServices
{
    public interface IProfilesServices
    {
        /// <summary>
        /// The favourite profile, selected at start.
        /// </summary>
        string FavoriteProfile { get; set; }

        List<string> GetDefaultProfilesName();
        /// <summary>
        /// The built-in profiles, then the saved ones.
        /// </summary>
        List<string> GetProfilesName();
        bool IsProfileDefault(string profileName);
        bool ProfileExists(string profileName);
        /// <summary>
        /// True when every user profile slot holds a profile.
        /// </summary>
        bool IsProfileSlotsFull();
        string GetNextAvailableProfileName(string profileName);
        Profile LoadProfile(string profileName);
        void SaveProfile(Profile profile, string profileName);
        void DeleteProfile(string profileName);
        List<AfterScanEvent> GetAfterScanEvents();
    }
}
