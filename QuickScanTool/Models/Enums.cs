/*
 * Declares the value sets a scan profile is built from: the scanner-side settings, the profile's
 * destination, file and after-scan options, and the answers of a yes/no dialog.
 */
namespace QuickScanToolModels.Twain
{
    public enum OriginalSize
    {
        /// <summary>
        /// Auto is declared first and so has the underlying value 0, which makes it the value of
        /// any OriginalSize left unset.
        /// </summary>
        Auto, Max, A3, A4, A5, A6, A8, A9, A10, A11, HalfA5, B5_JIS, B8_JIS, B9_JIS, B10_JIS, B11_JIS,
        Letter, Legal, HalfLetter, QuarterLetter, LegalJPN, HalfLegalJPN, ReceiptJPN, HagakiPostcard,
        BusinessCard, HalfBusinessCard, Business2by3, TwoByTwo, ThreeByThree, ID_card, Custom
    }

    public enum SendingSize { A3, A4, A5, B5_JIS, Letter, Legal }

    public enum FeedMethod { Flatbed, ADF_Simplex, ADF_Duplex }

    /// <summary>
    /// Each value equals its dots per inch, so casting to int gives the resolution; for example,
    /// (int)R300dpi is 300.
    /// </summary>
    public enum Resolution { R150dpi = 150, R200dpi = 200, R300dpi = 300, R400dpi = 400, R600dpi = 600, R1200dpi = 1200 }

    public enum ImageQuality { Standard, Low, Optimized }

    public enum ColorSettings { Color, GrayScale, Monochrome }

    public enum OriginalOrientation { PortraitTopEdgeTop, PortraitLeftEdgeTop, LandscapeTopEdgeTop, LandscapeLeftEdgeTop }

    public enum Exposure { Auto, Manual }

    /// <summary>
    /// TWAIN condition codes as the driver reports them.
    /// </summary>
    public enum TwainErrorCode { NONE = 0, BADVALUE = 10, CAPUNSUPPORTED = 13 }
}

namespace QuickScanToolModels.Profile
{
    public enum ScanDestination { Folder, Server, Email }

    public enum FileFormat { Compact_PDF, High_Compression_PDF, Microsoft_XPS, JPEG, TIFF, Multi_Page_TIFF }

    public enum PDFA { PDF, PDFA, PDFA2 }

    public enum AfterScanEvent { Nothing, Open_file, Open_folder }

    public enum CompressionQuality { Standard, High, XHigh }

    public enum Validate { OK, ERROR_INVALID_NAME, ERROR_INVALID_DESTINATION, ERROR_INVALID_DESTINATION_LENGTH_EXCEEDED, DIRECTORY_NOT_FOUND, NO_PERMISSION }
}

namespace QuickScanToolModels.Dialog
{
    /// <summary>
    /// Ask in DialogUtilities returns only YES or NO; CANCEL is not produced there.
    /// </summary>
    public enum DialogResult { YES, NO, CANCEL }
}
