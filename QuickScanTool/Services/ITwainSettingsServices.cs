/*
 * Declares reading the scanner's offered values and setting each scan option. Each setter reports
 * a TWAIN condition code: NONE (0) on success, otherwise a code such as BADVALUE or
 * CAPUNSUPPORTED. Exposure and contrast take plain integers.
 */
using QuickScanToolModels.Twain;

namespace QuickScanToolServices
{
    public interface ITwainSettingsServices
    {
        PossibleValues GetPossibleValues();
        TwainErrorCode SetOriginalSizes(OriginalSize value);
        TwainErrorCode SetSendingSize(SendingSize value);
        TwainErrorCode SetFeedMethod(FeedMethod value);
        TwainErrorCode SetResolution(Resolution value);
        TwainErrorCode SetPixelType(ColorSettings value);
        TwainErrorCode SetOriginalOrientation(OriginalOrientation value);
        TwainErrorCode SetImageQuality(ImageQuality value);
        TwainErrorCode SetExposureAuto(bool value);
        TwainErrorCode SetExposure(int value);
        TwainErrorCode SetContrast(int value);
    }
}
