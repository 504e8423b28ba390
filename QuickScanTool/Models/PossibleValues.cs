/*
 * Holds what the scanner offers for each setting: a list of allowed values per choice and a
 * numeric range for exposure and for contrast. Every list and range starts empty rather than null,
 * so readers can enumerate them without null checks.
 */
using System.Collections.Generic;

namespace QuickScanToolModels.Twain
{
    public class Range
    {
        public float Min { get; set; }
        public float Max { get; set; }
        public float Value { get; set; }
        /// <summary>
        /// Step defaults to 1, so a range whose step is never set moves in whole units; Min, Max
        /// and Value default to 0.
        /// </summary>
        public float Step { get; set; } = 1;
    }

    /// <summary>
    /// The values the scanner offers for each setting at the moment they were read.
    /// </summary>
    public class PossibleValues
    {
        public List<OriginalSize> OriginalSizes { get; set; } = new List<OriginalSize>();
        public List<SendingSize> SendingSizes { get; set; } = new List<SendingSize>();
        public List<FeedMethod> FeedMethods { get; set; } = new List<FeedMethod>();
        public List<Resolution> Resolutions { get; set; } = new List<Resolution>();
        public List<ImageQuality> ImageQualities { get; set; } = new List<ImageQuality>();
        public List<ColorSettings> ColorSettings { get; set; } = new List<ColorSettings>();
        public List<OriginalOrientation> OriginalOrientations { get; set; } = new List<OriginalOrientation>();
        public List<Exposure> Exposures { get; set; } = new List<Exposure>();
        public Range ExposureRange { get; set; } = new Range();
        public Range ContrastRange { get; set; } = new Range();
    }
}
