/*
 * A scan profile: the saved choices of destination, file output and scanner settings, plus
 * per-scan preview edits. Its default sizes depend on whether the current region is metric.
 * Equality and the hash code both come from one joined key of the settings. Two profiles with
 * different ids or names but the same settings therefore compare equal, so an edited profile
 * equals its loaded copy until a setting differs.
 */
using QuickScanToolModels.Twain;
using System;
using System.Globalization;
using System.IO;

namespace QuickScanToolModels.Profile
{
    public class Profile
    {
        /// <summary>
        /// Each new profile gets a fresh GUID string; the built-in profiles replace it with their
        /// name.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string ProfileName { get; set; } = "";
        public string FileName { get; set; } = "Scan";
        public ScanDestination ScanDestination { get; set; } = ScanDestination.Folder;
        public FileFormat FileFormat { get; set; } = FileFormat.Compact_PDF;
        public bool FileSeparation { get; set; }
        public bool SpeedPriority { get; set; }
        public int Quality { get; set; } = 50;
        public CompressionQuality CompressionQuality { get; set; } = CompressionQuality.Standard;
        public PDFA PDFA { get; set; } = PDFA.PDF;
        public bool SaveLocalCopy { get; set; }
        /// <summary>
        /// Read when the profile is constructed, so it is the current user's Documents folder
        /// unless a loaded value replaces it.
        /// </summary>
        public string FolderDestination { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public AfterScanEvent AfterScanEvent { get; set; } = AfterScanEvent.Open_folder;
        public OriginalSize OriginalSize { get; set; }
        public OriginalOrientation OriginalOrientation { get; set; } = OriginalOrientation.PortraitLeftEdgeTop;
        public FeedMethod FeedMethod { get; set; } = FeedMethod.Flatbed;
        public SendingSize SendingSize { get; set; }
        public Resolution Resolution { get; set; } = Resolution.R300dpi;
        public ColorSettings ColorSettings { get; set; } = ColorSettings.Color;
        public Exposure Exposure { get; set; } = Exposure.Auto;
        public Range ExposureRange { get; set; } = new Range { Min = -3, Max = 3 };
        public ImageQuality ImageQuality { get; set; } = ImageQuality.Standard;
        public Range ContrastRange { get; set; } = new Range { Min = -3, Max = 3 };

        // Set from the preview dialog for one scan; never part of the saved settings.
        public int AngleRotation { get; set; }
        public bool FlipVertical { get; set; }
        public bool FlipHorizontal { get; set; }
        public bool Crop { get; set; }
        public int CropX { get; set; }
        public int CropY { get; set; }
        public int CropWidth { get; set; }
        public int CropHeight { get; set; }

        public Profile()
        {
            // Metric regions start with A4 for both sizes; elsewhere the original size is Max and
            // the sending size is Letter.
            OriginalSize = IsMetric() ? OriginalSize.A4 : OriginalSize.Max;
            SendingSize = IsMetric() ? SendingSize.A4 : SendingSize.Letter;
        }

        public bool IsMetric()
        {
            return RegionInfo.CurrentRegion.IsMetric;
        }

        /// <summary>
        /// A name is invalid when it is missing or holds a character a file name cannot hold.
        /// </summary>
        public static bool IsProfileNameInvalid(string name)
        {
            // Null is invalid, but an empty or blank name passes here; AskProfileName checks the
            // length separately after trimming.
            return name == null || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }

        /// <summary>
        /// Compares the settings only: not the id, the profile name or the preview values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Profile p && Key() == p.Key();
        }

        /// <summary>
        /// Hashes the same key that Equals compares, so equal profiles share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return Key().GetHashCode();
        }

        private string Key()
        {
            // Settings joined with "|". Each range contributes only its Value, so profiles that
            // differ only in Min, Max or Step still compare equal, and a null range adds an empty
            // part. For example, a new Folder profile's key starts with
            // "Scan|Folder|Compact_PDF|False|False|50|".
            return string.Join("|", FileName, ScanDestination, FileFormat, FileSeparation, SpeedPriority, Quality, CompressionQuality, PDFA,
                SaveLocalCopy, FolderDestination, AfterScanEvent, OriginalSize, OriginalOrientation, FeedMethod, SendingSize, Resolution,
                ColorSettings, Exposure, ExposureRange?.Value, ImageQuality, ContrastRange?.Value);
        }
    }
}
