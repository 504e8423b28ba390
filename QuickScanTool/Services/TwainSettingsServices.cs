/*
 * Translates between the model's enums and the driver's string-named capabilities, all on the one
 * TwainScanner session created with this service. GetPossibleValues asks the driver which strings
 * it offers for each capability and parses them back into typed lists, and adds the exposure and
 * contrast ranges. Each setter turns its value into a string, passes it to the driver and casts
 * the driver's integer reply to TwainErrorCode. Exposure and contrast levels go through the
 * driver's own numeric setters instead.
 */
using QuickScanToolModels.Twain;
using System;
using System.Collections.Generic;
using System.Linq;
using TwainDriver;

namespace QuickScanToolServices
{
    /// <summary>
    /// The settings session with the scanner's TWAIN driver. The driver names each value as the
    /// model's enums do, resolutions in dpi.
    /// </summary>
    public class TwainSettingsServices : ITwainSettingsServices
    {
        public TwainScanner Scanner { get; } = new TwainScanner();

        public PossibleValues GetPossibleValues()
        {
            return new PossibleValues
            {
                OriginalSizes = Offered<OriginalSize>(Capability.OriginalSize),
                SendingSizes = Offered<SendingSize>(Capability.SendingSize),
                FeedMethods = Offered<FeedMethod>(Capability.FeedMethod),
                Resolutions = Scanner.GetOffered(Capability.Resolution).Select(r => (Resolution)int.Parse(r)).ToList(),
                ImageQualities = Offered<ImageQuality>(Capability.ImageQuality),
                ColorSettings = Offered<ColorSettings>(Capability.PixelType),
                OriginalOrientations = Offered<OriginalOrientation>(Capability.Orientation),
                Exposures = Offered<Exposure>(Capability.Exposure),
                ExposureRange = ToRange(Scanner.ExposureRange),
                ContrastRange = ToRange(Scanner.ContrastRange),
            };
        }

        public TwainErrorCode SetOriginalSizes(OriginalSize value) => Set(Capability.OriginalSize, value);

        public TwainErrorCode SetSendingSize(SendingSize value) => Set(Capability.SendingSize, value);

        public TwainErrorCode SetFeedMethod(FeedMethod value) => Set(Capability.FeedMethod, value);

        /// <summary>
        /// The int cast sends the dpi number, such as "300", where the other setters send the enum
        /// member's name.
        /// </summary>
        public TwainErrorCode SetResolution(Resolution value) => Set(Capability.Resolution, (int)value);

        public TwainErrorCode SetPixelType(ColorSettings value) => Set(Capability.PixelType, value);

        public TwainErrorCode SetOriginalOrientation(OriginalOrientation value) => Set(Capability.Orientation, value);

        public TwainErrorCode SetImageQuality(ImageQuality value) => Set(Capability.ImageQuality, value);

        /// <summary>
        /// The flag is sent as an Exposure value: true gives Auto, false gives Manual.
        /// </summary>
        public TwainErrorCode SetExposureAuto(bool value) => Set(Capability.Exposure, value ? Exposure.Auto : Exposure.Manual);

        public TwainErrorCode SetExposure(int value) => (TwainErrorCode)Scanner.SetExposure(value);

        public TwainErrorCode SetContrast(int value) => (TwainErrorCode)Scanner.SetContrast(value);

        private TwainErrorCode Set(Capability capability, object value)
        {
            return (TwainErrorCode)Scanner.Set(capability, value.ToString());
        }

        private List<T> Offered<T>(Capability capability)
        {
            // Enum.Parse is case-sensitive and throws for any name the enum lacks, so one unknown
            // driver string fails the whole GetPossibleValues call.
            return Scanner.GetOffered(capability).Select(v => (T)Enum.Parse(typeof(T), v)).ToList();
        }

        private static Range ToRange(ValueRange range)
        {
            return new Range { Min = range.Min, Max = range.Max, Step = range.Step, Value = range.Current };
        }
    }
}
