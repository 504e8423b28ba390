// Stand-in for the scanner's TWAIN driver (its data source), a device driver that is not on this
// machine. It offers a fixed set of values for each setting and ranges for exposure and contrast,
// takes a value it offers and refuses any other with a TWAIN condition code. The pages it yields
// are in TwainScanner.Pages.cs.
using System.Collections.Generic;

namespace TwainDriver
{
    public enum Capability { OriginalSize, SendingSize, FeedMethod, Resolution, PixelType, Orientation, ImageQuality, Exposure }

    /// <summary>
    /// TWAIN condition codes the stand-in answers with.
    /// </summary>
    public static class ConditionCode
    {
        public const int Success = 0;
        public const int BadValue = 10;
    }

    public class ValueRange
    {
        public int Min { get; }
        public int Max { get; }
        public int Step { get; } = 1;
        public int Current { get; internal set; }

        public ValueRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        internal int Set(int value)
        {
            if (value < Min || value > Max) return ConditionCode.BadValue;
            Current = value;
            return ConditionCode.Success;
        }
    }

    public partial class TwainScanner
    {
        private static readonly Dictionary<Capability, string[]> Offered = new Dictionary<Capability, string[]>
        {
            { Capability.OriginalSize, new[] { "Auto", "Max", "A4", "A5", "A6", "B5_JIS", "Letter", "HalfLetter", "BusinessCard", "Custom" } },
            { Capability.SendingSize, new[] { "A4", "A5", "B5_JIS", "Letter" } },
            { Capability.FeedMethod, new[] { "Flatbed", "ADF_Simplex", "ADF_Duplex" } },
            { Capability.Resolution, new[] { "150", "200", "300", "400", "600" } },
            { Capability.PixelType, new[] { "Color", "GrayScale", "Monochrome" } },
            { Capability.Orientation, new[] { "PortraitTopEdgeTop", "PortraitLeftEdgeTop", "LandscapeTopEdgeTop", "LandscapeLeftEdgeTop" } },
            { Capability.ImageQuality, new[] { "Standard", "Low", "Optimized" } },
            { Capability.Exposure, new[] { "Auto", "Manual" } },
        };

        /// <summary>
        /// Width and height in millimetres of each size offered; Auto and Custom scan as A4, Max
        /// as the whole glass.
        /// </summary>
        public static readonly Dictionary<string, double[]> SizesMm = new Dictionary<string, double[]>
        {
            { "Auto", new[] { 210.0, 297 } }, { "Max", new[] { 216.0, 297 } }, { "A4", new[] { 210.0, 297 } },
            { "A5", new[] { 148.0, 210 } }, { "A6", new[] { 105.0, 148 } }, { "B5_JIS", new[] { 182.0, 257 } },
            { "Letter", new[] { 215.9, 279.4 } }, { "HalfLetter", new[] { 139.7, 215.9 } },
            { "BusinessCard", new[] { 55.0, 91 } }, { "Custom", new[] { 210.0, 297 } },
        };

        private readonly Dictionary<Capability, string> _current = new Dictionary<Capability, string>();

        public ValueRange ExposureRange { get; } = new ValueRange(-3, 3);

        public ValueRange ContrastRange { get; } = new ValueRange(-3, 3);

        public TwainScanner()
        {
            foreach (var offer in Offered)
            {
                _current[offer.Key] = offer.Value[0];
            }
        }

        /// <summary>
        /// The values offered now for the setting.
        /// </summary>
        public IList<string> GetOffered(Capability capability)
        {
            return Offered[capability];
        }

        public string Get(Capability capability)
        {
            return _current[capability];
        }

        public int Set(Capability capability, string value)
        {
            if (System.Array.IndexOf(Offered[capability], value) < 0) return ConditionCode.BadValue;
            _current[capability] = value;
            return ConditionCode.Success;
        }

        public int SetExposure(int value)
        {
            return ExposureRange.Set(value);
        }

        /// <summary>
        /// Monochrome takes no contrast other than 0.
        /// </summary>
        public int SetContrast(int value)
        {
            if (value != 0 && Get(Capability.PixelType) == "Monochrome") return ConditionCode.BadValue;
            return ContrastRange.Set(value);
        }
    }
}
