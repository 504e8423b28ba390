/*
 * Keeps profiles in one folder under the roaming application data and creates that folder when the
 * service is built. Built-in profiles are recognised by name, after trimming and ignoring case,
 * and are rebuilt from code on each load. User profiles are XML files named after the trimmed
 * profile name, so a name resolves first to a built-in profile, then to its file. The favourite is
 * a plain text file in the same folder.
 */
using QuickScanToolModels.Profile;
using QuickScanToolResources.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace QuickScanToolServices
{
    /// <summary>
    /// Profiles are kept as XML files, one a profile, under the user's application data. The
    /// built-in profiles are made in code with their own defaults: never written nor deleted.
    /// </summary>
    public class ProfilesServices : IProfilesServices
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The number of user profile slots.
        /// </summary>
        public const int MaxUserProfiles = 10;

        private const string Extension = ".xml";

        /// <summary>
        /// Building an XmlSerializer for a type is costly, so one instance is built once and
        /// shared.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Profile));

        private readonly string _folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalrovik\\Quick Scan\\Profiles");

        /// <summary>
        /// The .txt extension keeps this file out of the *.xml listing of user profiles, so it
        /// takes no profile slot.
        /// </summary>
        private string FavoriteFile => Path.Combine(_folder, "favorite.txt");

        public ProfilesServices()
        {
            // CreateDirectory does nothing when the folder already exists, so each construction
            // can safely call it.
            Directory.CreateDirectory(_folder);
        }

        // Trimmed, as the profile file names are.
        public string FavoriteProfile
        {
            // A missing file gives an empty favourite.
            get { return File.Exists(FavoriteFile) ? File.ReadAllText(FavoriteFile).Trim() : ""; }
            set { File.WriteAllText(FavoriteFile, (value ?? "").Trim()); }
        }

        public List<string> GetDefaultProfilesName()
        {
            return new List<string> { Resource.SCAN_TO_PDF, Resource.SCAN_TO_FOLDER, Resource.SCAN_TO_EMAIL };
        }

        public List<string> GetProfilesName()
        {
            return GetDefaultProfilesName().Concat(GetUserProfilesName()).ToList();
        }

        public bool IsProfileDefault(string profileName)
        {
            // A null name stays null after ?.Trim() and matches no built-in name.
            return GetDefaultProfilesName().Contains(profileName?.Trim(), StringComparer.OrdinalIgnoreCase);
        }

        public bool ProfileExists(string profileName)
        {
            return IsProfileDefault(profileName) || File.Exists(GetPath(profileName));
        }

        public bool IsProfileSlotsFull()
        {
            // Only .xml files count, so with 10 or more files the slots are full.
            return GetUserProfilesName().Count() >= MaxUserProfiles;
        }

        /// <summary>
        /// The given name when it is free, else the first free "Profile n".
        /// </summary>
        public string GetNextAvailableProfileName(string profileName)
        {
            if (!string.IsNullOrWhiteSpace(profileName) && !ProfileExists(profileName))
            {
                return profileName;
            }
            var n = 1;
            // Counts up from 1 until the formatted name is free; with the names for 1 and 2 taken,
            // n reaches 3 and that name is returned. The slot limit is not checked here.
            while (ProfileExists(string.Format(Resource.NEW_PROFILE_NAME, n)))
            {
                n++;
            }
            return string.Format(Resource.NEW_PROFILE_NAME, n);
        }

        public Profile LoadProfile(string profileName)
        {
            if (IsProfileDefault(profileName))
            {
                // Built-in profiles are never read from disk, so any file with the same name is
                // ignored.
                return CreateDefaultProfile(profileName.Trim());
            }
            var path = GetPath(profileName);
            if (!File.Exists(path))
            {
                // A missing file and an unreadable one both give null.
                return null;
            }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (Profile)Serializer.Deserialize(stream);
                }
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports malformed content as InvalidOperationException; other
                // errors, such as I/O failures, are not caught here.
                log.Error("Problem reading profile \"" + path + "\"", e);
                return null;
            }
        }

        /// <summary>
        /// Writes the profile under the name; a built-in name, or a new one while the slots are
        /// full, is not written.
        /// </summary>
        public void SaveProfile(Profile profile, string profileName)
        {
            var path = GetPath(profileName);
            // Overwriting an existing file is allowed even at the limit; only a new file needs a
            // free slot. For example, with 10 files, saving under an existing name rewrites that
            // file, while a new name is dropped with a warning.
            if (IsProfileDefault(profileName) || (!File.Exists(path) && IsProfileSlotsFull()))
            {
                log.Warn("Profile \"" + profileName + "\" not saved");
                return;
            }
            // The passed profile object is changed here, not a copy.
            profile.ProfileName = profileName;
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, profile);
            }
        }

        public void DeleteProfile(string profileName)
        {
            // Built-in names and absent files are skipped without error.
            if (!IsProfileDefault(profileName) && File.Exists(GetPath(profileName)))
            {
                File.Delete(GetPath(profileName));
            }
        }

        public List<AfterScanEvent> GetAfterScanEvents()
        {
            // Listed in declaration order: Nothing, Open_file, Open_folder.
            return Enum.GetValues(typeof(AfterScanEvent)).Cast<AfterScanEvent>().ToList();
        }

        private IEnumerable<string> GetUserProfilesName()
        {
            // Names come from the file names, not from the ProfileName stored inside the files,
            // and are sorted ignoring case.
            return Directory.GetFiles(_folder, "*" + Extension).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
        }

        private string GetPath(string profileName)
        {
            return Path.Combine(_folder, (profileName ?? "").Trim() + Extension);
        }

        private static Profile CreateDefaultProfile(string profileName)
        {
            // The id is the name, so a built-in profile's id stays the same across loads, unlike
            // the GUID of a new profile.
            var profile = new Profile { Id = profileName, ProfileName = profileName };
            if (profileName.Equals(Resource.SCAN_TO_PDF, StringComparison.OrdinalIgnoreCase))
            {
                profile.AfterScanEvent = AfterScanEvent.Open_file;
            }
            else if (profileName.Equals(Resource.SCAN_TO_FOLDER, StringComparison.OrdinalIgnoreCase))
            {
                profile.FileFormat = FileFormat.TIFF;
            }
            else
            {
                // Any other built-in name lands here, which among the three is the email one: it
                // sends by email and does nothing after the scan.
                profile.ScanDestination = ScanDestination.Email;
                profile.AfterScanEvent = AfterScanEvent.Nothing;
            }
            return profile;
        }
    }
}
