/*
 * Holds a range's bounds, step and current value for binding, and converts explicitly into the
 * model's Range, with null giving null.
 */
using QuickScanToolModels.Twain;

namespace QuickScanTool.ViewModels
{
    public class RangeViewModel
    {
        public float Min { get; set; }
        public float Max { get; set; }
        public float Value { get; set; }
        public float Step { get; set; }

        public static explicit operator Range(RangeViewModel range)
        {
            return range == null ? null : new Range { Min = range.Min, Max = range.Max, Value = range.Value, Step = range.Step };
        }
    }
}
