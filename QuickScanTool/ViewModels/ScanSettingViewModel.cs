/*
 * Backs the scan settings screen. It holds one scan profile's settings as bindable properties,
 * sends each scanner-related choice to a TWAIN settings service, and loads, compares, saves and
 * scans profiles. Most scanner setters first ask the matching *Settings method to apply the value
 * through the driver, and they store it only if the driver accepts it. The driver's possible
 * values are then re-read to switch related controls on or off. ReloadProfile must run before the
 * option lists and fallbacks work, because it fills _possibleValues; while it runs,
 * IsChangesFromReload mutes error dialogs and has-changes messages. Profile switching, scanning,
 * preview, saving and window closing arrive as messenger messages, which share one static lock and
 * a re-entry flag.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using QuickScanTool.Messages;
using QuickScanTool.Utilities;
using QuickScanToolModels.Dialog;
using QuickScanToolModels.Profile;
using QuickScanToolModels.Twain;
using QuickScanToolPostProcess.Email;
using QuickScanToolResources.Properties;
using QuickScanToolServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;


namespace QuickScanTool.ViewModels
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class ScanSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Logger shared by all instances. IsUnc writes caught failures here, and ReloadProfile
        /// traces when it starts and finishes.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// The <see cref="OriginalSizes" /> property's name.
        /// </summary>
        public const string OriginalSizesPropertyName = "OriginalSizes";

	    /// <summary>
	    /// Option lists bound to the selection controls, each pairing an enum value with its
	    /// localized label. They start empty, so IsSettingsEmpty reports true until
	    /// ReloadProfileAdvanceSettings fills OriginalSizes from the driver's possible values.
	    /// </summary>
	    private List<KeyValuePair<OriginalSize, string>> _originalSizes = new List<KeyValuePair<OriginalSize, string>>();

        /// <summary>
        /// The <see cref="SendingSizes" /> property's name.
        /// </summary>
        public const string SendingSizesPropertyName = "SendingSizes";

	    private List<KeyValuePair<SendingSize, string>> _sendingSizes = new List<KeyValuePair<SendingSize, string>>();

	    /// <summary>
        /// The <see cref="FeedMethods" /> property's name.
        /// </summary>
        public const string FeedMethodsPropertyName = "FeedMethods";

	    private List<KeyValuePair<FeedMethod, string>> _feedMethods = new List<KeyValuePair<FeedMethod, string>>();

        /// <summary>
        /// The <see cref="Resolutions" /> property's name.
        /// </summary>
        public const string ResolutionsPropertyName = "Resolutions";

	    /// <summary>
	    /// Replaced as a whole by VerifyFormat, which removes higher resolutions for some file
	    /// formats, and by ReloadProfileAdvanceSettings, which restores the full driver list.
	    /// </summary>
	    private List<KeyValuePair<Resolution, string>> _resolutions = new List<KeyValuePair<Resolution, string>>();

        /// <summary>
        /// The <see cref="ImageQualities" /> property's name.
        /// </summary>
        public const string ImageQualitiesPropertyName = "ImageQualities";

	    /// <summary>
	    /// VerifyFormat narrows this to one fixed entry for High_Compression_PDF and three for XPS;
	    /// other formats get the driver's full list back.
	    /// </summary>
	    private List<KeyValuePair<ImageQuality, string>> _imageQualities = new List<KeyValuePair<ImageQuality, string>>();

        /// <summary>
        /// The <see cref="OriginalSize" /> property's name.
        /// </summary>
        public const string OriginalSizePropertyName = "OriginalSize";

        /// <summary>
        /// The backing fields of OriginalSize, FeedMethod, ColorSettings, OriginalOrientation,
        /// Resolution, ImageQuality and SendingSize are written only after the matching *Settings
        /// method returned true. Each therefore holds the last value the driver accepted.
        /// </summary>
        private OriginalSize _OriginalSize;

        /// <summary>
        /// The <see cref="FeedMethod" /> property's name.
        /// </summary>
        public const string FeedMethodPropertyName = "FeedMethod";

        private FeedMethod _feedMethod;

        /// <summary>
        /// The <see cref="ColorSettings" /> property's name.
        /// </summary>
        public const string ColorSettingsPropertyName = "ColorSettings";

        private ColorSettings _ColorSettings;

        /// <summary>
        /// The <see cref="OriginalOrientation" /> property's name.
        /// </summary>
        public const string OriginalOrientationPropertyName = "OriginalOrientation";

        private OriginalOrientation _OriginalOrientation;

        /// <summary>
        /// The <see cref="Resolution" /> property's name.
        /// </summary>
        public const string ResolutionPropertyName = "Resolution";

        private Resolution _Resolution;

        /// <summary>
        /// The <see cref="ExposureAuto" /> property's name.
        /// </summary>
        public const string ExposureAutoPropertyName = "ExposureAuto";

        /// <summary>
        /// _ExposureAuto and _Exposure describe the same choice in two forms. The ExposureAuto
        /// setter keeps _Exposure in step by writing that field directly.
        /// </summary>
        private bool _ExposureAuto;

        /// <summary>
        /// The <see cref="Exposure" /> property's name.
        /// </summary>
        public const string ExposurePropertyName = "Exposure";

        private Exposure _Exposure;

        /// <summary>
        /// The <see cref="ExposureRange" /> property's name.
        /// </summary>
        public const string ExposureRangePropertyName = "ExposureRange";

        /// <summary>
        /// Null until ReloadProfileAdvanceSettings builds it from the driver's exposure range. The
        /// ExposureValue setter writes into it, so that setter needs a completed reload first.
        /// </summary>
        private RangeViewModel _ExposureRange;

        /// <summary>
        /// The <see cref="ExposureValue" /> property's name.
        /// </summary>
        public const string ExposureValuePropertyName = "ExposureValue";

        /// <summary>
        /// Whole-number mirror of ExposureRange.Value, kept between -3 and 3 by its setter.
        /// </summary>
        private int _ExposureValue = 0;

        /// <summary>
        /// The <see cref="ImageQuality" /> property's name.
        /// </summary>
        public const string ImageQualityPropertyName = "ImageQuality";

        private ImageQuality _ImageQuality;

        /// <summary>
        /// The <see cref="ContrastRange" /> property's name.
        /// </summary>
        public const string ContrastRangePropertyName = "ContrastRange";

        /// <summary>
        /// Null until ReloadProfileAdvanceSettings builds it from the driver's contrast range;
        /// ContrastSettings returns early while it is null.
        /// </summary>
        private RangeViewModel _ContrastRange;

        /// <summary>
        /// The <see cref="ContrastValue" /> property's name.
        /// </summary>
        public const string ContrastValuePropertyName = "ContrastValue";

        /// <summary>
        /// Whole-number mirror of ContrastRange.Value, kept between -3 and 3 by its setter.
        /// </summary>
        private int _ContrastValue = 0;

        /// <summary>
        /// The <see cref="SendingSize" /> property's name.
        /// </summary>
        public const string SendingSizePropertyName = "SendingSize";

        private SendingSize _SendingSize;

        /// <summary>
        /// The <see cref="IsOriginalSizeEnabled" /> property's name.
        /// </summary>
        public const string IsOriginalSizeEnabledPropertyName = "IsOriginalSizeEnabled";

        /// <summary>
        /// Enable flags for the controls. The scanner-related ones are recomputed from the driver's
        /// possible values after each accepted change, and some setters below force a flag to false
        /// for certain file formats.
        /// </summary>
        private bool _IsOriginalSizeEnabled;

        /// <summary>
        /// The <see cref="IsFeedMethodEnabled" /> property's name.
        /// </summary>
        public const string IsFeedMethodEnabledPropertyName = "IsFeedMethodEnabled";

        private bool _IsFeedMethodEnabled;

        /// <summary>
        /// The <see cref="IsSendingSizeEnabled" /> property's name.
        /// </summary>
        public const string IsSendingSizeEnabledPropertyName = "IsSendingSizeEnabled";

        private bool _IsSendingSizeEnabled;

        /// <summary>
        /// The <see cref="IsResolutionEnabled" /> property's name.
        /// </summary>
        public const string IsResolutionEnabledPropertyName = "IsResolutionEnabled";

        private bool _IsResolutionEnabled;

        /// <summary>
        /// The <see cref="IsImageQualityEnabled" /> property's name.
        /// </summary>
        public const string IsImageQualityEnabledPropertyName = "IsImageQualityEnabled";

        private bool _IsImageQualityEnabled;

        /// <summary>
        /// The <see cref="IsOrientationEnabled" /> property's name.
        /// </summary>
        public const string IsOrientationEnabledPropertyName = "IsOrientationEnabled";

        private bool _IsOrientationEnabled;

        /// <summary>
        /// The <see cref="IsPortTopEdgeTopEnabled" /> property's name.
        /// </summary>
        public const string IsPortTopEdgeTopEnabledPropertyName = "IsPortTopEdgeTopEnabled";

        /// <summary>
        /// These four flags enable the individual orientation buttons. OriginalOrientationsSettings
        /// sets all four from the driver's list, and VerifyOriginalOrientationsSettings may then
        /// override the PortTopEdgeTop and LandTopEdgeLeft pair.
        /// </summary>
        private bool _IsPortTopEdgeTopEnabled;

        /// <summary>
        /// The <see cref="IsPortTopEdgeLeftEnabled" /> property's name.
        /// </summary>
        public const string IsPortTopEdgeLeftEnabledPropertyName = "IsPortTopEdgeLeftEnabled";

        private bool _IsPortTopEdgeLeftEnabled;

        /// <summary>
        /// The <see cref="IsLandTopEdgeTopEnabled" /> property's name.
        /// </summary>
        public const string IsLandTopEdgeTopEnabledPropertyName = "IsLandTopEdgeTopEnabled";

        private bool _IsLandTopEdgeTopEnabled;

        /// <summary>
        /// The <see cref="IsLandTopEdgeLeftEnabled" /> property's name.
        /// </summary>
        public const string IsLandTopEdgeLeftEnabledPropertyName = "IsLandTopEdgeLeftEnabled";


        private bool _IsLandTopEdgeLeftEnabled;

        /// <summary>
        /// The <see cref="IsColorSettingEnabled" /> property's name.
        /// </summary>
        public const string IsColorSettingEnabledPropertyName = "IsColorSettingEnabled";

        private bool _IsColorSettingEnabled;

        /// <summary>
        /// The <see cref="IsFullColorEnabled" /> property's name.
        /// </summary>
        public const string IsFullColorEnabledPropertyName = "IsFullColorEnabled";

        private bool _IsFullColorEnabled;

        /// <summary>
        /// The <see cref="IsGrayScaleEnabled" /> property's name.
        /// </summary>
        public const string IsGrayScaleEnabledPropertyName = "IsGrayScaleEnabled";

        private bool _IsGrayScaleEnabled;

        /// <summary>
        /// The <see cref="IsMonochromeEnabled" /> property's name.
        /// </summary>
        public const string IsMonochromeEnabledPropertyName = "IsMonochromeEnabled";

        private bool _IsMonochromeEnabled;

        /// <summary>
        /// The <see cref="IsExposureEnabled" /> property's name.
        /// </summary>
        public const string IsExposureEnabledPropertyName = "IsExposureEnabled";

        private bool _IsExposureEnabled;

        /// <summary>
        /// The <see cref="IsExposureAutoEnabled" /> property's name.
        /// </summary>
        public const string IsExposureAutoEnabledPropertyName = "IsExposureAutoEnabled";

        private bool _IsExposureAutoEnabled;

        /// <summary>
        /// The <see cref="IsContrastEnabled" /> property's name.
        /// </summary>
        public const string IsContrastEnabledPropertyName = "IsContrastEnabled";

        private bool _IsContrastEnabled;

        /// <summary>
        /// Gets the OriginalSizes property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<OriginalSize, string>> OriginalSizes
        {
            get
            {
                return _originalSizes;
            }
            set
            {
                // Set raises PropertyChanged only when a different list instance is assigned, so
                // the code that replaces these lists builds a new list each time instead of
                // editing the current one.
                Set<List<KeyValuePair<OriginalSize, string>>>(OriginalSizesPropertyName, ref _originalSizes, value);
            }
        }

        /// <summary>
        /// Gets the SendingSizes property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<SendingSize, string>> SendingSizes
        {
            get
            {
                return _sendingSizes;
            }
            set
            {
                Set<List<KeyValuePair<SendingSize, string>>>(SendingSizesPropertyName, ref _sendingSizes, value);
            }
        }

        /// <summary>
        /// Gets the FeedMethods property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<FeedMethod, string>> FeedMethods
        {
            get
            {
                return _feedMethods;
            }
            set
            {
                Set<List<KeyValuePair<FeedMethod, string>>>(FeedMethodsPropertyName, ref _feedMethods, value);
            }
        }

        /// <summary>
        /// Gets the Resolutions property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<Resolution, string>> Resolutions
        {
            get
            {
                return _resolutions;
            }
            set
            {
                Set<List<KeyValuePair<Resolution, string>>>(ResolutionsPropertyName, ref _resolutions, value);
            }
        }

        /// <summary>
        /// Gets the ImageQualities property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<ImageQuality, string>> ImageQualities
        {
            get
            {
                return _imageQualities;
            }
            set
            {
                Set<List<KeyValuePair<ImageQuality, string>>>(ImageQualitiesPropertyName, ref _imageQualities, value);
            }
        }

        /// <summary>
        /// Gets the OriginalSize property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public OriginalSize OriginalSize
        {
            get
            {
                return _OriginalSize;
            }

            set
            {
                // On acceptance, the orientation flags are re-evaluated for the new size. On
                // rejection, the stored size is unchanged but PropertyChanged is raised anyway, so
                // the bound combo box re-reads the old value and drops the user's pick.
                if (OriginalSizesSettings(value))
                {
                    Set(ref _OriginalSize, value);
                    VerifyOriginalOrientationsSettings();
                    SendHasChangesInProfileMessage();
                }
                else
                {
                    RaisePropertyChanged(OriginalSizePropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the FeedMethod property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public FeedMethod FeedMethod
        {
            get
            {
                return _feedMethod;
            }

            set
            {
                // Stored only when the driver accepts the feed method. A flatbed feed then enables
                // preview through a message, and every other feed method disables it.
                if (FeedMethodSettings(value))
                {
                    Set(ref _feedMethod, value);
                    SendHasChangesInProfileMessage();
                    if (value == FeedMethod.Flatbed) {
                        CommonMessages.SendPreviewEnable();
                    }
                    else {
                        CommonMessages.SendPreviewDisable();
                    }
                }
                else
                {
                    RaisePropertyChanged(FeedMethodPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the ColorSettings property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ColorSettings ColorSettings
        {
            get
            {
                return _ColorSettings;
            }

            set
            {
                // After an accepted change, VerifyQualitySettings recomputes IsQualityEnabled,
                // which depends on whether the new color is monochrome together with the current
                // file format. A refused color leaves the field as it was.
                if (ColorSettingsSettings(value))
                {
                    Set(ref _ColorSettings, value);
                    VerifyQualitySettings();
                    SendHasChangesInProfileMessage();
                }
            }
        }

        /// <summary>
        /// Gets the OriginalOrientation property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public OriginalOrientation OriginalOrientation
        {
            get
            {
                return _OriginalOrientation;
            }

            set
            {
                // OriginalOrientationsSettings first sets the four orientation flags from the
                // driver. VerifyOriginalOrientationsSettings then overwrites two of them according
                // to the current OriginalSize, so the order of these calls decides the final
                // flags.
                if (OriginalOrientationsSettings(value))
                {
                    Set(ref _OriginalOrientation, value);
                    VerifyOriginalOrientationsSettings();
                    SendHasChangesInProfileMessage();
                }
            }
        }

        /// <summary>
        /// Gets the Resolution property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Resolution Resolution
        {
            get
            {
                return _Resolution;
            }

            set
            {
                // ResolutionSettings can refuse 1200 dpi when the sending size is not A4 and
                // contrast is off. The else branch raises PropertyChanged so the view falls back
                // to the stored resolution.
                if (ResolutionSettings(value))
                {
                    Set(ref _Resolution, value);
                    SendHasChangesInProfileMessage();
                }
                else
                {
                    RaisePropertyChanged(ResolutionPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the ExposureAuto property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ExposureAuto
        {
            get
            {
                return _ExposureAuto;
            }

            set
            {
                // _Exposure is written directly instead of through the Exposure property, because
                // the Exposure setter assigns ExposureAuto again and the two setters would call
                // each other. Bindings on Exposure are therefore not notified from here. Example:
                // true stores Exposure.Auto, false stores Exposure.Manual.
                if (ExposureAutoSettings(value))
                {
                    Set(ref _ExposureAuto, value);
                    _Exposure = value ? Exposure.Auto : Exposure.Manual;
                    SendHasChangesInProfileMessage();
                }
            }
        }

        /// <summary>
        /// Gets the Exposure property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public Exposure Exposure
        {
            get
            {
                return _Exposure;
            }

            set
            {
                // Stored without asking the driver; the driver call happens inside ExposureAuto,
                // where Exposure.Auto maps to true and any other value maps to false.
                Set(ref _Exposure, value);
                ExposureAuto = value == Exposure.Auto ? true : false;
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the ExposureRange property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public RangeViewModel ExposureRange
        {
            get
            {
                return _ExposureRange;
            }
            set
            {
                // ExposureRangeSettings then sends the range's value to the driver, unless auto
                // exposure is on or the format is High_Compression_PDF, and recomputes the
                // exposure flags.
                Set(ref _ExposureRange, value);
                ExposureRangeSettings();
            }
        }

        /// <summary>
        /// Gets the ExposureValue property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int ExposureValue
        {
            get
            {
                return _ExposureValue;
            }

            set
            {
                // Clamped to -3..3 before storing: 5 becomes 3 and -4 becomes -3. The value is
                // copied into ExposureRange.Value because ExposureRangeSettings reads the range,
                // not this field, when it calls the driver.
                if (value < -3) value = -3;
                if (value >   3) value =  3;
                Set(ref _ExposureValue, value);
                _ExposureRange.Value = _ExposureValue;
                ExposureRangeSettings();
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the ImageQuality property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ImageQuality ImageQuality
        {
            get
            {
                return _ImageQuality;
            }

            set
            {
                if (ImageQualitySettings(value))
                {
                    Set(ref _ImageQuality, value);
                    SendHasChangesInProfileMessage();
                }
            }
        }

        /// <summary>
        /// Gets the ContrastRange property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public RangeViewModel ContrastRange
        {
            get
            {
                return _ContrastRange;
            }
            set
            {
                // ContrastSettings sends the range value to the driver and recomputes
                // IsContrastEnabled from the driver's contrast range.
                Set(ref _ContrastRange, value);
                ContrastSettings();
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the ContrastValue property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int ContrastValue
        {
            get
            {
                return _ContrastValue;
            }

            set
            {
                // Clamped to -3..3 like ExposureValue, then copied into ContrastRange.Value so
                // GetProfile and ContrastSettings see the same number.
                if (value < -3) value = -3;
                if (value >  3) value =  3;
                Set(ref _ContrastValue, value);
                _ContrastRange.Value = _ContrastValue;
                VerifyContrastSettings(ColorSettings.Monochrome);
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the SendingSize property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public SendingSize SendingSize
        {
            get
            {
                return _SendingSize;
            }

            set
            {
                // SendingSizeSettings refuses a non-A4 size while 1200 dpi is selected and
                // contrast is off. A refused value leaves the field unchanged.
                if (SendingSizeSettings(value))
                {
                    Set(ref _SendingSize, value);
                    SendHasChangesInProfileMessage();
                }
            }
        }

        /// <summary>
        /// Builds a fresh list from the _possibleValues snapshot taken in ReloadProfile, so it
        /// needs a reload first. The sibling builders below follow the same pattern. Returning a
        /// new instance on every call lets the list setters raise PropertyChanged.
        /// </summary>
        private List<KeyValuePair<Resolution, string>> GetResolutions()
        {

            return _possibleValues.Resolutions.Select(r => new KeyValuePair<Resolution, string>(r, r.ToLocalizedString())).ToList();

        }

        private List<KeyValuePair<FeedMethod, string>> GetFeedMethods()
        {
            return _possibleValues.FeedMethods.Select(r => new KeyValuePair<FeedMethod, string>(r, r.ToLocalizedString())).ToList();
        }

        private List<KeyValuePair<OriginalSize, string>> GetOriginalSizes()
        {
            return _possibleValues.OriginalSizes.Select(r => new KeyValuePair<OriginalSize, string>(r, r.ToLocalizedString())).ToList();
        }

        private List<KeyValuePair<SendingSize, string>> GetSendingSizes()
        {
            return _possibleValues.SendingSizes.Select(r => new KeyValuePair<SendingSize, string>(r, r.ToLocalizedString())).ToList();
        }

        private List<KeyValuePair<ImageQuality, string>> GetImageQualities()
        {
            return _possibleValues.ImageQualities.Select(r => new KeyValuePair<ImageQuality, string>(r, r.ToLocalizedString())).ToList();
        }


        /// <summary>
        /// Fallback rule shared by the Get* methods below: a value the driver supports is kept,
        /// otherwise the first supported value is taken. An empty list yields the enum's default
        /// value. Example: a stored Custom on a driver listing only [A4, HalfLetter] returns A4.
        /// </summary>
        private OriginalSize GetOriginalSize(OriginalSize originalSize)
        {
            if (_possibleValues.OriginalSizes.Contains(originalSize))
            {
                return originalSize;
            }
            return _possibleValues.OriginalSizes.FirstOrDefault();
        }

        private SendingSize GetSendingSize(SendingSize sendingSize)
        {
            if (_possibleValues.SendingSizes.Contains(sendingSize))
            {
                return sendingSize;
            }
            return _possibleValues.SendingSizes.FirstOrDefault();
        }

        private FeedMethod GetFeedMethod(FeedMethod feedMethod)
        {
            if (_possibleValues.FeedMethods.Contains(feedMethod))
            {
                return feedMethod;
            }
            return _possibleValues.FeedMethods.FirstOrDefault();
        }

        private ColorSettings GetColorSettings(ColorSettings colorSettings)
        {
            if (_possibleValues.ColorSettings.Contains(colorSettings))
            {
                return colorSettings;
            }
            return _possibleValues.ColorSettings.FirstOrDefault();
        }

        private OriginalOrientation GetOriginalOrientation(OriginalOrientation originalOrientation)
        {
            if (_possibleValues.OriginalOrientations.Contains(originalOrientation))
            {
                return originalOrientation;
            }
            return _possibleValues.OriginalOrientations.FirstOrDefault();
        }

        private Resolution GetResolution(Resolution resolution)
        {
            if (_possibleValues.Resolutions.Contains(resolution))
            {
                return resolution;
            }
            return _possibleValues.Resolutions.FirstOrDefault();
        }

        /// <summary>
        /// Exposures is the driver's list of exposure modes. During a full reload the result flows
        /// into the Exposure setter, which then drives ExposureAuto.
        /// </summary>
        private Exposure GetExposure(Exposure exposure)
        {
            if (_possibleValues.Exposures.Contains(exposure))
            {
                return exposure;
            }
            return _possibleValues.Exposures.FirstOrDefault();
        }

        private ImageQuality GetImageQuality(ImageQuality imageQuality)
        {
            if (_possibleValues.ImageQualities.Contains(imageQuality))
            {
                return imageQuality;
            }
            return _possibleValues.ImageQualities.FirstOrDefault();
        }

        /// <summary>
        /// Gets the IsOriginalSizeEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsOriginalSizeEnabled
        {
            get
            {
                return _IsOriginalSizeEnabled;
            }

            set
            {
                Set(ref _IsOriginalSizeEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsFeedMethodEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsFeedMethodEnabled
        {
            get
            {
                return _IsFeedMethodEnabled;
            }

            set
            {
                Set(ref _IsFeedMethodEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsSendingSizeEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsSendingSizeEnabled
        {
            get
            {
                return _IsSendingSizeEnabled;
            }

            set
            {
                Set(ref _IsSendingSizeEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsResolutionEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsResolutionEnabled
        {
            get
            {
                return _IsResolutionEnabled;
            }

            set
            {
                Set(ref _IsResolutionEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsImageQualityEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsImageQualityEnabled
        {
            get
            {
                return _IsImageQualityEnabled;
            }

            set
            {
                Set(ref _IsImageQualityEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsOrientationEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsOrientationEnabled
        {
            get
            {
                return _IsOrientationEnabled;
            }

            set
            {
                Set(ref _IsOrientationEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsPortTopEdgeTopEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsPortTopEdgeTopEnabled
        {
            get
            {
                return _IsPortTopEdgeTopEnabled;
            }

            set
            {
                Set(ref _IsPortTopEdgeTopEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsPortTopEdgeLeftEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsPortTopEdgeLeftEnabled
        {
            get
            {
                return _IsPortTopEdgeLeftEnabled;
            }

            set
            {
                Set(ref _IsPortTopEdgeLeftEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsLandTopEdgeTopEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsLandTopEdgeTopEnabled
        {
            get
            {
                return _IsLandTopEdgeTopEnabled;
            }

            set
            {
                Set(ref _IsLandTopEdgeTopEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsLandTopEdgeLeftEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsLandTopEdgeLeftEnabled
        {
            get
            {
                return _IsLandTopEdgeLeftEnabled;
            }

            set
            {
                Set(ref _IsLandTopEdgeLeftEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsColorSettingEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsColorSettingEnabled
        {
            get
            {
                return _IsColorSettingEnabled;
            }

            set
            {
                Set(ref _IsColorSettingEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsFullColorEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsFullColorEnabled
        {
            get
            {
                return _IsFullColorEnabled;
            }

            set
            {
                Set(ref _IsFullColorEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsGrayScaleEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsGrayScaleEnabled
        {
            get
            {
                return _IsGrayScaleEnabled;
            }

            set
            {
                Set(ref _IsGrayScaleEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsMonochromeEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsMonochromeEnabled
        {
            get
            {
                return _IsMonochromeEnabled;
            }

            set
            {
                // Whatever value is passed in, monochrome stays off for High_Compression_PDF and
                // JPEG, and while no original sizes are loaded. ColorSettingsSettings therefore
                // cannot re-enable it for those formats, even when the driver lists Monochrome.
                if ((FileFormat == FileFormat.High_Compression_PDF || FileFormat == FileFormat.JPEG) || IsSettingsEmpty())
                {
                    value = false;
                }
                Set(ref _IsMonochromeEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsExposureEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsExposureEnabled
        {
            get
            {
                return _IsExposureEnabled;
            }

            set
            {
                // High_Compression_PDF keeps manual exposure disabled, regardless of what the
                // driver's exposure range allows.
                if (FileFormat == FileFormat.High_Compression_PDF) value = false;
                Set(ref _IsExposureEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsExposureAutoEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsExposureAutoEnabled
        {
            get
            {
                return _IsExposureAutoEnabled;
            }
            set
            {
                // Disabled while nothing has been loaded from the driver, or for
                // High_Compression_PDF. This overrides the true that ExposureRangeSettings and
                // ExposureAutoSettings pass in.
                if (IsSettingsEmpty() || FileFormat == FileFormat.High_Compression_PDF)
                {
                    value = false;
                }
                Set(ref _IsExposureAutoEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsContrastEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsContrastEnabled
        {
            get
            {
                return _IsContrastEnabled;
            }

            set
            {
                Set(ref _IsContrastEnabled, value);
            }
        }

        private bool VerifyContrastSettings(ColorSettings value)
        {
            // Probes the driver by setting contrast to 0. If even that fails, the driver has no
            // usable contrast, so the control is disabled and true lets the color change go ahead.
            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetContrast(0)))
            {
                IsContrastEnabled = false;
                return true;
            }

            // For monochrome, the current ContrastValue is tried. If the driver refuses it,
            // ContrastValue is reset to 0, whose setter calls back into this method. False then
            // makes ColorSettingsSettings reject the monochrome change.
            if (value == ColorSettings.Monochrome)
            {
                if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetContrast(ContrastValue)))
                {
                    ContrastValue = 0;
                    HandleShowInvalidConfigurationError();
                    return false;
                }
            }

            return true;
        }

        private void VerifyMonochromeSettings()
        {
            if (ContrastValue != 0)
            {
                if (ColorSettings == ColorSettings.Monochrome)
                {
                    HandleShowInvalidConfigurationError();
                    ContrastValue = 0;
                }
            }
        }


        /// <summary>
        /// Reads a fresh GetPossibleValues instead of the _possibleValues snapshot, because the
        /// driver's lists can change after each setting. With no Custom size listed, both flags go
        /// off. With Custom listed, they stay on only for sizes outside the three case groups.
        /// Example: BusinessCard turns both off, while a size in none of the groups turns both on.
        /// </summary>
        private void VerifyOriginalOrientationsSettings()
        {
            bool haveCustomSelection = false;

            PossibleValues currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            for (int i = 0; i < currentPossibleValues.OriginalSizes.Count; i++)
            {
                if (currentPossibleValues.OriginalSizes[i] == OriginalSize.Custom)
                {
                    haveCustomSelection = true;
                    break;
                }
            }

            if (!haveCustomSelection)
            {
                IsPortTopEdgeTopEnabled = false;
                IsLandTopEdgeLeftEnabled = false;
            }
            else
            {
                switch (OriginalSize)
                {
                    case OriginalSize.HalfBusinessCard:
                    case OriginalSize.BusinessCard:
                    case OriginalSize.Custom:
                    case OriginalSize.B8_JIS:
                    case OriginalSize.HagakiPostcard:
                    case OriginalSize.HalfLetter:
                    case OriginalSize.QuarterLetter:
                    case OriginalSize.Auto:
                    case OriginalSize.TwoByTwo:
                    case OriginalSize.ThreeByThree:
                    case OriginalSize.ID_card:
                        IsPortTopEdgeTopEnabled = false;
                        IsLandTopEdgeLeftEnabled = false;
                        break;
                    case OriginalSize.Business2by3:
                        IsPortTopEdgeTopEnabled = false;
                        IsLandTopEdgeLeftEnabled = false;
                        break;
                    case OriginalSize.A10:
                    case OriginalSize.B9_JIS:
                    case OriginalSize.A9:
                    case OriginalSize.HalfLegalJPN:
                    case OriginalSize.A8:
                    case OriginalSize.HalfA5:
                    case OriginalSize.B10_JIS:
                    case OriginalSize.B11_JIS:
                    case OriginalSize.A11:
                    case OriginalSize.ReceiptJPN:
                    case OriginalSize.LegalJPN:
                        IsPortTopEdgeTopEnabled = false;
                        IsLandTopEdgeLeftEnabled = false;
                        break;
                    default:
                        IsPortTopEdgeTopEnabled = true;
                        IsLandTopEdgeLeftEnabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Checked before a resolution change. When contrast is disabled, 1200 dpi is allowed only
        /// with an A4 sending size. Example: R1200dpi with a SendingSize other than A4 shows the
        /// error and returns false; with contrast enabled, the check always passes.
        /// </summary>
        private bool VerifySendingSizeSettings(Resolution value)
        {
            if (!IsContrastEnabled)
            {
                if (value == Resolution.R1200dpi)
                {
                    if (SendingSize != SendingSize.A4)
                    {
                        HandleShowInvalidConfigurationError();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mirror check before a sending-size change. When contrast is disabled and 1200 dpi is the
        /// current resolution, only A4 passes; any other size shows the error and returns false.
        /// </summary>
        private bool VerifyResolutionSettings(SendingSize value)
        {
            if (!IsContrastEnabled)
            {
                if (value != SendingSize.A4)
                {
                    if (Resolution == Resolution.R1200dpi)
                    {
                        HandleShowInvalidConfigurationError();
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Records the setting for <see cref="OriginalSize"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool OriginalSizesSettings(OriginalSize value)
        {
            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetOriginalSizes(value)))
            {
                // When the driver rejects the size while one of these two orientations is
                // selected, the orientation is switched to PortraitLeftEdgeTop and the size is
                // tried once more, so a size the driver still rejects is not stored.
                if (OriginalOrientation == OriginalOrientation.PortraitTopEdgeTop || OriginalOrientation == OriginalOrientation.LandscapeLeftEdgeTop)
                {
                    OriginalOrientation = OriginalOrientation.PortraitLeftEdgeTop;
                    return OriginalSizesSettings(value);
                }

                HandleShowInvalidConfigurationError();
                return false;
            }
            // The size was accepted; the control stays enabled only while the driver still lists
            // at least one original size.
            var currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            IsOriginalSizeEnabled = currentPossibleValues.OriginalSizes.Count > 0;
            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="SendingSize"/>
        /// </summary>
        /// <param name="value"></param>
        /// <param name="showErrorMessage"> if the error message displayed</param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool SendingSizeSettings(SendingSize value, bool showErrorMessage = true)
        {
            // showErrorMessage false lets VerifyFormat try a size silently. It suppresses only the
            // driver-rejection dialog, not the dialog raised by VerifyResolutionSettings.
            if (!VerifyResolutionSettings(value))
            {
                return false;
            }

            _twainSettingsServices.SetSendingSize(value);

            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetSendingSize(value)))
            {
                if (showErrorMessage)
                {
                    HandleShowInvalidConfigurationError();
                }
                return false;
            }
            var currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            IsSendingSizeEnabled = currentPossibleValues.SendingSizes.Count > 0;
            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="OriginalOrientation"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool OriginalOrientationsSettings(OriginalOrientation value)
        {
            // Sends the orientation to the driver. Each orientation button then follows whether
            // the driver still lists that orientation, and the group is enabled while the driver
            // lists at least one.
            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetOriginalOrientation(value)))
            {
                HandleShowInvalidConfigurationError();
                return false;
            }

            var currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            IsOrientationEnabled = currentPossibleValues.OriginalOrientations.Count > 0;
            IsPortTopEdgeTopEnabled = currentPossibleValues.OriginalOrientations.Contains(OriginalOrientation.PortraitTopEdgeTop);
            IsPortTopEdgeLeftEnabled = currentPossibleValues.OriginalOrientations.Contains(OriginalOrientation.PortraitLeftEdgeTop);
            IsLandTopEdgeTopEnabled = currentPossibleValues.OriginalOrientations.Contains(OriginalOrientation.LandscapeTopEdgeTop);
            IsLandTopEdgeLeftEnabled = currentPossibleValues.OriginalOrientations.Contains(OriginalOrientation.LandscapeLeftEdgeTop);
            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="FeedMethod"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool FeedMethodSettings(FeedMethod value)
        {
            // Sends the feed method to the driver. On success, the control stays enabled while the
            // driver lists at least one feed method.
            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetFeedMethod(value)))
            {
                HandleShowInvalidConfigurationError();
                return false;
            }

            var currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            IsFeedMethodEnabled = currentPossibleValues.FeedMethods.Count > 0;
            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="Resolution"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool ResolutionSettings(Resolution value)
        {
            if (!VerifySendingSizeSettings(value))
            {
                return false;
            }
            // 1200 dpi is never sent to the driver as such: it is applied as 600 dpi, while the
            // Resolution property keeps R1200dpi. Every other value goes through unchanged.
            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetResolution((value == Resolution.R1200dpi) ? Resolution.R600dpi : value)))
            {
                HandleShowInvalidConfigurationError();
                return false;
            }

            var currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            IsResolutionEnabled = currentPossibleValues.Resolutions.Count > 0;
            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="ColorSettings"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool ColorSettingsSettings(ColorSettings value)
        {
            // The contrast check runs before the pixel type is sent, so a monochrome request with
            // an unsupported contrast is refused without touching the driver's pixel type.
            if (!VerifyContrastSettings(value))
            {
                return false;
            }

            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetPixelType(value)))
            {
                HandleShowInvalidConfigurationError();
                return false;
            }

            var currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            // The three color buttons follow the driver's list. The IsMonochromeEnabled setter can
            // still force monochrome off for some file formats or when no sizes are loaded.
            IsColorSettingEnabled = currentPossibleValues.ColorSettings.Count > 0;
            IsFullColorEnabled = currentPossibleValues.ColorSettings.Contains(ColorSettings.Color);
            IsGrayScaleEnabled = currentPossibleValues.ColorSettings.Contains(ColorSettings.GrayScale);
            IsMonochromeEnabled = currentPossibleValues.ColorSettings.Contains(ColorSettings.Monochrome);
            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="ExposureAuto"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool ExposureAutoSettings(bool value)
        {
            _twainSettingsServices.SetExposureAuto(value);

            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetExposureAuto(value)))
            {
                HandleShowInvalidConfigurationError();
                return false;
            }

            // Exposure controls are usable only when the driver's range spans both sides of zero:
            // Min -3 and Max 3 enables them, Min 0 and Max 0 disables them. With auto on, manual
            // exposure is disabled but the auto toggle stays enabled. The ExposureRange
            // notification makes the view re-read the range.
            PossibleValues newPossibleValues = _twainSettingsServices.GetPossibleValues();
            bool exposureSettingEnabled = newPossibleValues.ExposureRange.Max > 0 && newPossibleValues.ExposureRange.Min < 0;
            if (exposureSettingEnabled)
            {
                IsExposureEnabled = !value;
                IsExposureAutoEnabled = true;
                RaisePropertyChanged(ExposureRangePropertyName);
            }
            else
            {
                IsExposureEnabled = false;
                IsExposureAutoEnabled = false;
            }
            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="ExposureRange"/>
        /// </summary>
        public void ExposureRangeSettings()
        {
            // For High_Compression_PDF, exposure is forced to manual with value 0 and both
            // controls are disabled. Raising IsChangesFromReload for that span silences the
            // dialogs and has-changes messages those setter calls would produce. The saved flag is
            // restored afterwards, so a surrounding reload keeps its own state.
            if (FileFormat == FileFormat.High_Compression_PDF)
            {
                bool changesFromReload = IsChangesFromReload;
                //to prevent typified behaviors on the event ExposureSettings
                IsChangesFromReload = true;
                Exposure = Exposure.Manual;
                ExposureAuto = false;

                if (ExposureRange != null)
                {
                    ExposureRange.Value = 0;
                }

                IsExposureEnabled = false;
                IsExposureAutoEnabled = false;

                IsChangesFromReload = changesFromReload;
                return;
            }

            // Any other format enables the auto toggle. The early return leaves manual exposure
            // untouched while auto is on, or before any range exists.
            IsExposureAutoEnabled = true;

            if (ExposureAuto || ExposureRange == null)
            {
                return;
            }

            // For manual exposure, auto is switched off in the driver and the range value is sent,
            // except during a reload, where 0 is sent. Both flags then follow the driver's range
            // using the same both-sides-of-zero rule as ExposureAutoSettings.
            _twainSettingsServices.SetExposureAuto(false);
            _twainSettingsServices.SetExposure(IsChangesFromReload ? 0 : (int)ExposureRange.Value);

            PossibleValues newPossibleValues = _twainSettingsServices.GetPossibleValues();
            bool exposureSettingEnabled = newPossibleValues.ExposureRange.Max > 0 && newPossibleValues.ExposureRange.Min < 0;
            IsExposureEnabled = exposureSettingEnabled;
            IsExposureAutoEnabled = exposureSettingEnabled;
        }


        /// <summary>
        /// Records the setting for <see cref="ImageQuality"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns><see langword="true"/> if the setting has been successfully set</returns>
        public bool ImageQualitySettings(ImageQuality value)
        {
            _twainSettingsServices.SetImageQuality(value);

            if (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetImageQuality(value)))
            {
                HandleShowInvalidConfigurationError();
                return false;
            }
            
            // Image quality is disabled for High_Compression_PDF even when the driver offers
            // qualities.
            var currentPossibleValues = _twainSettingsServices.GetPossibleValues();
            IsImageQualityEnabled = currentPossibleValues.ImageQualities.Count > 0 && FileFormat != FileFormat.High_Compression_PDF;

            return true;
        }

        /// <summary>
        /// Records the setting for <see cref="ContrastRange"/>
        /// </summary>
        public void ContrastSettings()
        {
            // Returns quietly before the first reload, when no range exists. Otherwise the range
            // value is sent (0 during a reload), and the driver's possible values are read right
            // after that call.
            if (ContrastRange == null)
            {
                return;
            }

            _twainSettingsServices.SetContrast(IsChangesFromReload ? 0 : (int)ContrastRange.Value);
            PossibleValues newPossibleValues = _twainSettingsServices.GetPossibleValues();

            // The control is disabled for High_Compression_PDF or when the driver rejects contrast
            // 0. Otherwise it is enabled only when the driver's contrast range spans zero, for
            // example Min -2 and Max 2.
            if (FileFormat == FileFormat.High_Compression_PDF || (!IsConfigurationTWAINErrorCodeResultAccpetable(_twainSettingsServices.SetContrast(0))))
            {
                IsContrastEnabled = false;
            }
            else
            {
                IsContrastEnabled = newPossibleValues.ContrastRange.Max > 0 && newPossibleValues.ContrastRange.Min < 0;
            }
            
        }

        /// <summary>
        /// Created on the first get and cached, so the view always binds to the same command
        /// instance. The command parameter is the color the pressed button stands for.
        /// </summary>
        private RelayCommand<ColorSettings> _setColorSetting;

        /// <summary>
        /// Gets the SetColorSetting.
        /// </summary>
        public RelayCommand<ColorSettings> SetColorSetting
        {
            get
            {
                return _setColorSetting
                    ?? (_setColorSetting = new RelayCommand<ColorSettings>(
                    colorSetting =>
                    {
                        ExecuteSetColorSetting(colorSetting);
                    }));
            }
        }

        private void ExecuteSetColorSetting(ColorSettings colorSetting)
        {
            // Goes through the ColorSettings property, so the driver check and the follow-up flag
            // updates run exactly as they do for a direct binding.
            ColorSettings = colorSetting;
        }

        private RelayCommand<OriginalOrientation> _setOriginalOrientation;

        /// <summary>
        /// Gets the SetOriginalOrientation.
        /// </summary>
        public RelayCommand<OriginalOrientation> SetOriginalOrientation
        {
            get
            {
                return _setOriginalOrientation
                    ?? (_setOriginalOrientation = new RelayCommand<OriginalOrientation>(
                    orientation =>
                    {
                        ExecuteSetOriginalOrientation(orientation);
                    }));
            }
        }

        private void ExecuteSetOriginalOrientation(OriginalOrientation orientation)
        {
            // Goes through the OriginalOrientation property, so the driver check and the
            // orientation flag updates run for button presses as well.
            OriginalOrientation = orientation;
        }

        #region Configuration

        private IProfilesServices _profileServices;
        private IDialogUtilities _dialogUtilities;
        private ITwainSettingsServices _twainSettingsServices;
        /// <summary>
        /// Snapshot of the driver's possible values, refreshed only by ReloadProfile. The Get* list
        /// builders and fallbacks read it, while the *Settings methods query the service afresh
        /// after each change. Null until the first reload.
        /// </summary>
        private PossibleValues _possibleValues;

        public bool IsConfigurationTWAINErrorCodeResultAccpetable(TwainErrorCode errorCode)
        {
            // Treats TwainErrorCode.NONE and the raw value 65535 as success; every other code
            // means the driver refused the setting.
            if (errorCode == TwainErrorCode.NONE || 65535 == (int)errorCode)
                return true;

            return false;
        }


        /// <summary>
        /// Handle error messages
        /// </summary>
        public void HandleShowInvalidConfigurationError()
        {
            // During a reload, errors are swallowed. A profile with values the current driver
            // rejects therefore falls back quietly, instead of showing one dialog per setting.
            if (!IsChangesFromReload)
            {
                _dialogUtilities.ShowErrorMessageBoxDialog(Resource.ERR_INVALID_CONFIGURATION);
            }
        }

        /// <summary>
        /// Verifies whether the settings are all empty
        /// </summary>
        /// <returns></returns>
        public bool IsSettingsEmpty()
        {
            // Empty OriginalSizes means either that no reload has happened yet or that the driver
            // reports no sizes. Callers use this to skip save prompts and to keep monochrome and
            // auto exposure off.
            return OriginalSizes.Count == 0;
        }
        #endregion


        private RelayCommand _exposureMinus;

        /// <summary>
        /// Gets the ExposureMinus.
        /// </summary>
        public RelayCommand ExposureMinus
        {
            get
            {
                return _exposureMinus
                    ?? (_exposureMinus = new RelayCommand(
                    () =>
                    {
                        MinusExposure();
                    }));
            }
        }
        /// <summary>
        /// Steps by one through the clamping setter, so repeated presses stop at -3. Each step
        /// re-runs ExposureRangeSettings, which sends the value to the driver when manual exposure
        /// applies.
        /// </summary>
        private void MinusExposure()
        {
            ExposureValue--;
        }

        private RelayCommand _exposurePlus;
        /// <summary>
        /// Gets the ExposurePlus.
        /// </summary>
        public RelayCommand ExposurePlus
        {
            get
            {
                return _exposurePlus
                    ?? (_exposurePlus = new RelayCommand(
                    () =>
                    {
                        PlusExposure();
                    }));
            }
        }
        private void PlusExposure()
        {
            // Steps by one; the setter stops the value at 3.
            ExposureValue++;
        }

        private RelayCommand _contrastMinus;

        /// <summary>
        /// Gets the ContrastMinus.
        /// </summary>
        public RelayCommand ContrastMinus
        {
            get
            {
                return _contrastMinus
                    ?? (_contrastMinus = new RelayCommand(
                    () =>
                    {
                        MinusContrast();
                    }));
            }
        }

        private void MinusContrast()
        {
            // Steps by one; the setter clamps the value between -3 and 3 and copies it into
            // ContrastRange.
            ContrastValue--;
        }

        private RelayCommand _contrastPlus;

        /// <summary>
        /// Gets the ContrastPlus.
        /// </summary>
        public RelayCommand ContrastPlus
        {
            get
            {
                return _contrastPlus
                    ?? (_contrastPlus = new RelayCommand(
                    () =>
                    {
                        PlusContrast();
                    }));
            }
        }

        private void PlusContrast()
        {
            ContrastValue++;
        }

        /// <summary>
        /// The <see cref="ScanDestinations" /> property's name.
        /// </summary>
        public const string ScanDestinationsPropertyName = "ScanDestinations";

	    /// <summary>
	    /// File-output option lists, filled from the fixed builders below during ReloadProfile.
	    /// ScanDestinations and FileFormats may have entries removed for the built-in profiles.
	    /// </summary>
	    private List<KeyValuePair<ScanDestination, string>> _scanDestinations = new List<KeyValuePair<ScanDestination, string>>();

        /// <summary>
        /// The <see cref="FileFormats" /> property's name.
        /// </summary>
        public const string FileFormatsPropertyName = "FileFormats";

	    private List<KeyValuePair<FileFormat, string>> _fileFormats = new List<KeyValuePair<FileFormat, string>>();

	    /// <summary>
        /// The <see cref="PDFAs" /> property's name.
        /// </summary>
        public const string PDFAsPropertyName = "PDFAs";

	    private List<KeyValuePair<PDFA, string>> _PDFAs = new List<KeyValuePair<PDFA, string>>();

        /// <summary>
        /// The <see cref="AfterScanEvents" /> property's name.
        /// </summary>
        public const string AfterScanEventsPropertyName = "AfterScanEvents";

	    private List<AfterScanEvent> _afterScanEvents = new List<AfterScanEvent>();

        /// <summary>
        /// The <see cref="CompressionQualities" /> property's name.
        /// </summary>
        public const string CompressionQualitiesPropertyName = "CompressionQualities";

	    private List<KeyValuePair<CompressionQuality, string>> _compressionQualities = new List<KeyValuePair<CompressionQuality, string>>();

        /// <summary>
        /// The <see cref="OriginalFileName" /> property's name.
        /// </summary>
        public const string OriginalFileNamePropertyName = "OriginalFileName";

        /// <summary>
        /// Name of the profile as loaded. HasChangesInProfileSettings reloads the stored profile by
        /// this name for comparison, and the save paths delete that stored profile before writing
        /// under the current name.
        /// </summary>
        private string _originalFileName = "";

        /// <summary>
        /// The <see cref="ProfileName" /> property's name.
        /// </summary>
        public const string ProfileNamePropertyName = "ProfileName";

        private string _profileName = "";

        /// <summary>
        /// The <see cref="FileName" /> property's name.
        /// </summary>
        public const string FileNamePropertyName = "FileName";

        private string _fileName = "";

        /// <summary>
        /// The <see cref="FileFormat" /> property's name.
        /// </summary>
        public const string FileFormatPropertyName = "FileFormat";

        private FileFormat _fileFormat;

        /// <summary>
        /// The <see cref="FileSeparation" /> property's name.
        /// </summary>
        public const string FileSeparationPropertyName = "FileSeparation";

        private bool _fileSeperation = false;

        /// <summary>
        /// The <see cref="SpeedPriority" /> property's name.
        /// </summary>
        public const string SpeedPriorityPropertyName = "SpeedPriority";

        private bool _speedPriority = false;

        /// <summary>
        /// The <see cref="Quality" /> property's name.
        /// </summary>
        public const string QualityPropertyName = "Quality";

        /// <summary>
        /// Output quality, kept between 0 and 100 by the Quality setter.
        /// </summary>
        private int _quality;

        /// <summary>
        /// The <see cref="PDFA" /> property's name.
        /// </summary>
        public const string PDFAPropertyName = "PDFA";

        private PDFA _PDFA;

        /// <summary>
        /// The <see cref="CompressionQuality" /> property's name.
        /// </summary>
        public const string CompressionQualityPropertyName = "CompressionQuality";

        private CompressionQuality _compressionQuality;

        /// <summary>
        /// The <see cref="ScanDestination" /> property's name.
        /// </summary>
        public const string ScanDestinationPropertyName = "ScanDestination";

        private ScanDestination _scanDestination;

        /// <summary>
        /// The <see cref="SaveLocalCopy" /> property's name.
        /// </summary>
        public const string SaveLocalCopyPropertyName = "SaveLocalCopy";

        private bool _saveLocalCopy = false;

        /// <summary>
        /// The <see cref="FolderDestination" /> property's name.
        /// </summary>
        public const string FolderDestinationPropertyName = "FolderDestination";

        private string _folderDestination = "";

        /// <summary>
        /// The <see cref="AfterScanEvent" /> property's name.
        /// </summary>
        public const string AfterScanEventPropertyName = "AfterScanEvent";

        /// <summary>
        /// After-scan action. VerifyAfterScanValue moves it from Open_file to Open_folder when the
        /// format or file separation no longer allows opening a single file.
        /// </summary>
        private AfterScanEvent _afterScanEvent;

        /// <summary>
        /// The <see cref="IsPDFAShown" /> property's name.
        /// </summary>
        public const string IsPDFAShownPropertyName = "IsPDFAShown";

        /// <summary>
        /// The <see cref="IsSeparateFileShown" /> property's name.
        /// </summary>
        public const string IsSeparateFileShownPropertyName = "IsSeparateFileShown";

        /// <summary>
        /// The <see cref="IsSpeedPriorityShown" /> property's name.
        /// </summary>
        public const string IsSpeedPriorityShownPropertyName = "IsSpeedPriorityShown";

        /// <summary>
        /// The <see cref="IsImageQualityShown" /> property's name.
        /// </summary>
        public const string IsImageQualityShownPropertyName = "IsImageQualityShown";

        /// <summary>
        /// The <see cref="IsQualityEnabled" /> property's name.
        /// </summary>
        public const string IsQualityEnabledPropertyName = "IsQualityEnabled";

        /// <summary>
        /// Backing field for IsQualityEnabled; its setter forces false for Compact_PDF or XPS in
        /// monochrome.
        /// </summary>
        private bool _IsQualityEnabled;

        /// <summary>
        /// The <see cref="IsCompressionQualityShown" /> property's name.
        /// </summary>
        public const string IsCompressionQualityShownPropertyName = "IsCompressionQualityShown";

        /// <summary>
        /// The <see cref="IsSaveLocalCopyShown" /> property's name.
        /// </summary>
        public const string IsSaveLocalCopyShownPropertyName = "IsSaveLocalCopyShown";

        /// <summary>
        /// The <see cref="IsAfterScanningOpenTheFileEnabled" /> property's name.
        /// </summary>
        public const string IsAfterScanningOpenTheFileEnabledPropertyName = "IsAfterScanningOpenTheFileEnabled";

        /// <summary>
        /// The <see cref="IsSaveSettingsEnabled" /> property's name.
        /// </summary>
        public const string IsSaveSettingsEnabledPropertyName = "IsSaveSettingsEnabled";

        /// <summary>
        /// The <see cref="IsScanDestinationShown" /> property's name.
        /// </summary>
        public const string IsScanDestinationShownPropertyName = "IsScanDestinationShown";

        /// <summary>
        /// Gets the ScanDestinations property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<ScanDestination, string>> ScanDestinations
        {
            get
            {
                return _scanDestinations;
            }
            set
            {
                Set<List<KeyValuePair<ScanDestination, string>>>(ScanDestinationsPropertyName, ref _scanDestinations, value);
            }
        }

        /// <summary>
        /// Gets the FileFormats property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<FileFormat, string>> FileFormats
        {
            get
            {
                return _fileFormats;
            }
            set
            {
                Set<List<KeyValuePair<FileFormat, string>>>(FileFormatsPropertyName, ref _fileFormats, value);
            }
        }

        /// <summary>
        /// Gets the PDFAs property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<PDFA, string>> PDFAs
        {
            get
            {
                return _PDFAs;
            }
            set
            {
                Set<List<KeyValuePair<PDFA, string>>>(PDFAsPropertyName, ref _PDFAs, value);
            }
        }

        /// <summary>
        /// Gets the AfterScanEvents property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<AfterScanEvent> AfterScanEvents
        {
            get
            {
                return _afterScanEvents;
            }
            set
            {
                Set<List<AfterScanEvent>>(AfterScanEventsPropertyName, ref _afterScanEvents, value);
            }
        }

        /// <summary>
        /// Gets the CompressionQualities property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<KeyValuePair<CompressionQuality, string>> CompressionQualities
        {
            get
            {
                return _compressionQualities;
            }
            set
            {
                Set<List<KeyValuePair<CompressionQuality, string>>>(CompressionQualitiesPropertyName, ref _compressionQualities, value);
            }
        }

        /// <summary>
        /// Gets the OriginalFileName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string OriginalFileName
        {
            get
            {
                return _originalFileName;
            }
            set
            {
                Set(OriginalFileNamePropertyName, ref _originalFileName, value);
            }
        }


        /// <summary>
        /// Gets the ProfileName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProfileName
        {
            get
            {
                return _profileName;
            }
            set
            {
                // CleanProfileName swaps an invalid name for the current one, so a rejected edit
                // leaves ProfileName as it was. The has-changes message is still sent whenever no
                // reload is running.
                Set(ProfileNamePropertyName, ref _profileName, CleanProfileName(value));
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the FileName property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // CleanFileName keeps the previous file name when the new one is judged invalid by
                // Profile.IsProfileNameInvalid.
                Set(FileNamePropertyName, ref _fileName, CleanFileName(value));
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the FileFormat property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public FileFormat FileFormat
        {
            get
            {
                return _fileFormat;
            }
            set
            {
                // Order matters here. VerifyFormat adjusts resolution, quality and the monochrome
                // flag first. VerifyColorSettings then moves a monochrome choice that is no longer
                // allowed to color. Only after that does VerifyQualitySettings read the final
                // color. The Is*Shown properties have no backing fields, so their changes are
                // announced here.
                this.Set(ref _fileFormat, value);
                VerifyAfterScanValue();
                VerifyFormat();
                VerifyColorSettings();
                VerifyQualitySettings();
                SendHasChangesInProfileMessage();
                this.RaisePropertyChanged(IsPDFAShownPropertyName);
                this.RaisePropertyChanged(IsSeparateFileShownPropertyName);
                this.RaisePropertyChanged(IsImageQualityShownPropertyName);
                this.RaisePropertyChanged(IsCompressionQualityShownPropertyName);
                this.RaisePropertyChanged(IsSpeedPriorityShownPropertyName);
            }
        }

        /// <summary>
        /// Gets the FileSeparation property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool FileSeparation
        {
            get
            {
                return _fileSeperation;
            }
            set
            {
                Set(ref _fileSeperation, value);
                // Separating files can rule out opening the file after scanning, so the after-scan
                // choice is re-checked.
                VerifyAfterScanValue();
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the SpeedPriority property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SpeedPriority
        {
            get
            {
                return _speedPriority;
            }

            set
            {
                // The flag drives the driver's resolution: true asks for 300 dpi, false for 600
                // dpi. The flag is stored only if the driver accepts, and the Resolution property
                // itself is not changed here.
                if (ResolutionSettings(value ? Resolution.R300dpi : Resolution.R600dpi))
                {
                    Set(ref _speedPriority, value);
                    SendHasChangesInProfileMessage();
                }
            }
        }

        /// <summary>
        /// Gets the Quality property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int Quality
        {
            get
            {
                return _quality;
            }

            set
            {
                // Example: 120 stores 100, and -5 stores 0.
                if (value < 0) value = 0;
                if (value > 100) value = 100;
                Set(ref _quality, value);
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the PDFA property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public PDFA PDFA
        {
            get
            {
                return _PDFA;
            }
            set
            {
                Set(ref _PDFA, value);
                // Re-announces FileFormat without running its setter, so the format checks in that
                // setter do not run again.
                this.RaisePropertyChanged(FileFormatPropertyName);
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the CompressionQuality property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public CompressionQuality CompressionQuality
        {
            get
            {
                return _compressionQuality;
            }
            set
            {
                Set(ref _compressionQuality, value);
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the ScanDestination property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ScanDestination ScanDestination
        {
            get
            {
                return _scanDestination;
            }
            set
            {
                // The requested destination is first reconciled with FolderDestination, and
                // choosing Server or Folder can rewrite the folder. The value is applied when it
                // differs, or when neither the old nor the new value is Server. So Folder to
                // Folder re-raises the notifications, but Server to Server does not.
                var newValue = VerifyFolderDestinationIfUnc(value, true);
                if (_scanDestination != newValue || (_scanDestination != ScanDestination.Server && newValue != ScanDestination.Server))
                {
                    _scanDestination = newValue;
                    this.RaisePropertyChanged(ScanDestinationPropertyName);
                    SendHasChangesInProfileMessage();
                    this.RaisePropertyChanged(IsSaveSettingsEnabledPropertyName);
                    this.RaisePropertyChanged(IsSaveLocalCopyShownPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the SaveLocalCopy property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool SaveLocalCopy
        {
            get
            {
                return _saveLocalCopy;
            }
            set
            {
                Set(ref _saveLocalCopy, value);
                this.SendHasChangesInProfileMessage();
                this.RaisePropertyChanged(IsSaveSettingsEnabledPropertyName);
            }
        }

        /// <summary>
        /// Gets the FolderDestination property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string FolderDestination
        {
            get
            {
                return _folderDestination;
            }
            set
            {
                // A path with forbidden characters is dropped in favour of the current one. The
                // destination is then re-derived from the path: a UNC or network-drive path turns
                // Folder into Server, a local path turns Server into Folder, and Email is kept.
                Set(ref _folderDestination, CleanFolderDestination(value));
                ScanDestination = VerifyFolderDestinationIfUnc(ScanDestination);
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Gets the AfterScanEvent property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public AfterScanEvent AfterScanEvent
        {
            get
            {
                return _afterScanEvent;
            }
            set
            {
                Set(ref _afterScanEvent, value);
                SendHasChangesInProfileMessage();
            }
        }

        /// <summary>
        /// Fixed lists that do not depend on the driver; entries are shown in the order they are
        /// added.
        /// </summary>
        private List<KeyValuePair<PDFA, string>> GetPDFAs()
        {
            var list = new List<KeyValuePair<PDFA, string>>();
            list.Add(new KeyValuePair<PDFA, string>(PDFA.PDF, PDFA.PDF.ToLocalizedString()));
            list.Add(new KeyValuePair<PDFA, string>(PDFA.PDFA, PDFA.PDFA.ToLocalizedString()));
            list.Add(new KeyValuePair<PDFA, string>(PDFA.PDFA2, PDFA.PDFA2.ToLocalizedString()));
            return list;
        }

        /// <summary>
        /// Folder, Server and Email in that order. ReloadProfile removes entries from this list for
        /// the built-in folder and email profiles.
        /// </summary>
        public List<KeyValuePair<ScanDestination, string>> GetScanDestinations()
        {
            var list = new List<KeyValuePair<ScanDestination, string>>();
            list.Add(new KeyValuePair<ScanDestination, string>(ScanDestination.Folder, ScanDestination.Folder.ToLocalizedString()));
            list.Add(new KeyValuePair<ScanDestination, string>(ScanDestination.Server, ScanDestination.Server.ToLocalizedString()));
            list.Add(new KeyValuePair<ScanDestination, string>(ScanDestination.Email, ScanDestination.Email.ToLocalizedString()));
            return list;
        }

        /// <summary>
        /// All six output formats; ReloadProfile keeps only the two PDF formats for the built-in
        /// PDF profile.
        /// </summary>
        private List<KeyValuePair<FileFormat, string>> GetFileFormats()
        {
            var list = new List<KeyValuePair<FileFormat, string>>();
            list.Add(new KeyValuePair<FileFormat, string>(FileFormat.Compact_PDF, FileFormat.Compact_PDF.ToLocalizedString()));
            list.Add(new KeyValuePair<FileFormat, string>(FileFormat.High_Compression_PDF, FileFormat.High_Compression_PDF.ToLocalizedString()));
            list.Add(new KeyValuePair<FileFormat, string>(FileFormat.Microsoft_XPS, FileFormat.Microsoft_XPS.ToLocalizedString()));
            list.Add(new KeyValuePair<FileFormat, string>(FileFormat.JPEG, FileFormat.JPEG.ToLocalizedString()));
            list.Add(new KeyValuePair<FileFormat, string>(FileFormat.TIFF, FileFormat.TIFF.ToLocalizedString()));
            list.Add(new KeyValuePair<FileFormat, string>(FileFormat.Multi_Page_TIFF, FileFormat.Multi_Page_TIFF.ToLocalizedString()));
            return list;
        }

        private List<KeyValuePair<CompressionQuality, string>> GetCompressionQualities()
        {
            var list = new List<KeyValuePair<CompressionQuality, string>>();
            list.Add(new KeyValuePair<CompressionQuality, string>(CompressionQuality.Standard, CompressionQuality.Standard.ToLocalizedString()));
            list.Add(new KeyValuePair<CompressionQuality, string>(CompressionQuality.High, CompressionQuality.High.ToLocalizedString()));
            list.Add(new KeyValuePair<CompressionQuality, string>(CompressionQuality.XHigh, CompressionQuality.XHigh.ToLocalizedString()));
            return list;
        }

        /// <summary>
        /// Gets the IsPDFAShown property.
        /// </summary>
        public bool IsPDFAShown
        {
            // These Is*Shown values are computed from FileFormat on every read. Because they have
            // no fields, the FileFormat setter raises their notifications.
            get { return FileFormat == FileFormat.Compact_PDF || FileFormat == FileFormat.High_Compression_PDF; }
        }

        /// <summary>
        /// Gets the IsSeparateFileShown property.
        /// </summary>
        public bool IsSeparateFileShown
        {
            get { return FileFormat == FileFormat.Compact_PDF || FileFormat == FileFormat.Microsoft_XPS || FileFormat == FileFormat.High_Compression_PDF; }
        }

        /// <summary>
        /// Gets the IsSpeedPriorityShown property.
        /// </summary>
        public bool IsSpeedPriorityShown
        {
            get { return FileFormat == FileFormat.High_Compression_PDF; }
        }

        /// <summary>
        /// Gets the IsImageQualityShown property.
        /// </summary>
        public bool IsImageQualityShown
        {
            // Hidden for both TIFF variants and High_Compression_PDF; shown for Compact_PDF, XPS
            // and JPEG.
            get { return FileFormat != FileFormat.TIFF && FileFormat != FileFormat.Multi_Page_TIFF && FileFormat != FileFormat.High_Compression_PDF; }
        }

        /// <summary>
        /// Gets the IsQualityEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsQualityEnabled
        {
            get
            {
                return _IsQualityEnabled;
            }

            set
            {
                // Compact_PDF and XPS in monochrome keep quality off, whatever value is passed in;
                // VerifyQualitySettings applies the same rule.
                if ((FileFormat == FileFormat.Compact_PDF || FileFormat == FileFormat.Microsoft_XPS) && ColorSettings == ColorSettings.Monochrome)
                    value = false;

                Set(ref _IsQualityEnabled, value);
            }
        }

        /// <summary>
        /// Gets the IsCompressionQualityShown property.
        /// </summary>
        public bool IsCompressionQualityShown
        {
            get { return FileFormat == FileFormat.High_Compression_PDF; }
        }

        /// <summary>
        /// Gets the IsSaveLocalCopyShown property.
        /// </summary>
        public bool IsSaveLocalCopyShown
        {
            get { return ScanDestination == ScanDestination.Email; }
        }

        /// <summary>
        /// Gets the IsAfterScanningOpenTheFileEnabled property.
        /// </summary>
        public bool IsAfterScanningOpenTheFileEnabled {
            get
            {
                // Opening the file is offered only for formats that produce one file: the PDF or
                // XPS variants without file separation. Example: Compact_PDF with FileSeparation
                // false gives true. JPEG gives false, because it is neither multi-page nor
                // separable.
                bool isMultiPageFormat = FileFormat != FileFormat.TIFF && FileFormat != FileFormat.JPEG && FileFormat != FileFormat.Multi_Page_TIFF;
                bool isSingleFile = !FileSeparation && IsSeparateFileShown;
                return isMultiPageFormat & isSingleFile;
            }
        }

        /// <summary>
        /// Gets the IsSaveSettingsEnabled property.
        /// </summary>
        public bool IsSaveSettingsEnabled
        {
            // Saving needs a folder, so Email without a local copy disables it; every other
            // destination enables it.
            get { return ScanDestination != ScanDestination.Email || SaveLocalCopy; }
        }

        /// <summary>
        /// Gets the IsScanDestinationShown property.
        /// </summary>
        public bool IsScanDestinationShown
        {
            // Hidden for the built-in Scan to Email profile, matched case-insensitively against
            // the localized resource name.
            get { return !ProfileName.Equals(Resource.SCAN_TO_EMAIL, StringComparison.OrdinalIgnoreCase); }
        }

        private void VerifyAfterScanValue()
        {
            // If the current format or separation no longer allows opening the file, Open_file
            // becomes Open_folder. The enable flag is announced either way.
            if (!IsAfterScanningOpenTheFileEnabled && _afterScanEvent == AfterScanEvent.Open_file)
            {
                AfterScanEvent = AfterScanEvent.Open_folder;
            }
            RaisePropertyChanged(IsAfterScanningOpenTheFileEnabledPropertyName);
        }

        private void VerifyFormat()
        {
            // For High_Compression_PDF, resolutions above 300 dpi are removed by matching their
            // localized labels, and 300 dpi is requested, falling back to the first driver
            // resolution if it is absent. Image quality is narrowed to Low.
            if (FileFormat == FileFormat.High_Compression_PDF)//[High Speed PDF]
            {
                var resolutions = GetResolutions();
                resolutions.Remove(resolutions.Find(x => x.Value == Resolution.R400dpi.ToLocalizedString()));
                resolutions.Remove(resolutions.Find(x => x.Value == Resolution.R600dpi.ToLocalizedString()));
                resolutions.Remove(resolutions.Find(x => x.Value == Resolution.R1200dpi.ToLocalizedString()));

                Resolutions = resolutions;
                Resolution = GetResolution(Resolution.R300dpi);

                var imageQualities = new List<KeyValuePair<ImageQuality, string>>();
                imageQualities.Add(new KeyValuePair<ImageQuality, string>(ImageQuality.Low, ImageQuality.Low.ToLocalizedString()));
                
                ImageQualities = imageQualities;
                ImageQuality = GetImageQuality(ImageQuality.Low);
            }
            else if (FileFormat == FileFormat.Microsoft_XPS)//XPS
            {
                // For XPS, only 1200 dpi is removed. 300 dpi is requested, the qualities offered
                // are Standard, Low and Optimized, and Low is selected.
                var resolutions = GetResolutions();
                resolutions.Remove(resolutions.Find(x => x.Value == Resolution.R1200dpi.ToLocalizedString()));

                Resolutions = resolutions;
                Resolution = GetResolution(Resolution.R300dpi);

                var imageQualities = new List<KeyValuePair<ImageQuality, string>>();
                imageQualities.Add(new KeyValuePair<ImageQuality, string>(ImageQuality.Standard, ImageQuality.Standard.ToLocalizedString()));
                imageQualities.Add(new KeyValuePair<ImageQuality, string>(ImageQuality.Low, ImageQuality.Low.ToLocalizedString()));
                imageQualities.Add(new KeyValuePair<ImageQuality, string>(ImageQuality.Optimized, ImageQuality.Optimized.ToLocalizedString()));

                ImageQualities = imageQualities;
                ImageQuality = GetImageQuality(ImageQuality.Low);
            }
            else
            {
                // Other formats get the full driver lists back without changing the current
                // selection.
                Resolutions = GetResolutions();
                ImageQualities = GetImageQualities();
            }


            if (FileFormat == FileFormat.High_Compression_PDF || FileFormat == FileFormat.JPEG)//[High Speed PDF] or JPEG
            {
                // For these formats, the sending size is switched to A4 while monochrome is turned
                // off and a monochrome color choice is moved to color. The previous size, passed
                // through the driver fallback, is then retried without a dialog. It is restored
                // only if the driver accepts it; otherwise A4 stays.
                var oriSendingSize = SendingSize;
                SendingSize = SendingSize.A4;
                ExposureAuto = false;
                IsMonochromeEnabled = false;
                VerifyColorSettings();
                oriSendingSize = GetSendingSize(oriSendingSize);
                if (SendingSizeSettings(oriSendingSize, false))
                {
                    SendingSize = oriSendingSize;
                }
            }
            else
            {
                // Other formats allow monochrome again, subject to the checks in the
                // IsMonochromeEnabled setter; ColorSettingsSettings later refines it from the
                // driver.
                IsMonochromeEnabled = true;
            }

            // Finally, the exposure, contrast and image-quality flags are recomputed for the new
            // format.
            ExposureRangeSettings();
            ContrastSettings();
            ImageQualitySettings(ImageQuality);
        }

        private void VerifyColorSettings()
        {
            // Runs after the monochrome flag may have been cleared, so a stored monochrome choice
            // becomes color instead of staying on a disabled option.
            if (!IsMonochromeEnabled && ColorSettings == ColorSettings.Monochrome)
            {
                ColorSettings = ColorSettings.Color;
            }
        }

        private void VerifyQualitySettings()
        {
            // Example: XPS with Monochrome gives false; XPS with GrayScale, or JPEG with
            // Monochrome, gives true.
            if ((FileFormat == FileFormat.Compact_PDF || FileFormat == FileFormat.Microsoft_XPS) && ColorSettings == ColorSettings.Monochrome)
            {
                IsQualityEnabled = false;
            }
            else
            {
                IsQualityEnabled = true;
            }
        }

        private string CleanFileName(string fileName)
        {
            // Invalid input is ignored by returning the current value, so the property keeps its
            // last valid text.
            return Profile.IsProfileNameInvalid(fileName) ? _fileName : fileName;
        }

        private string CleanProfileName(string profileName)
        {
            return Profile.IsProfileNameInvalid(profileName) ? _profileName : profileName;
        }

        private string CleanFolderDestination(string folderDestination)
        {
            // Rejects a path containing any of the characters HasInvalidDirectoryCharacters
            // checks, keeping the previous folder.
            return HasInvalidDirectoryCharacters(folderDestination) ? _folderDestination : folderDestination;
        }

        private ScanDestination VerifyFolderDestinationIfUnc(ScanDestination value, bool ScanDestinationChanged = false)
        {
            // With ScanDestinationChanged true, when a destination is picked, the folder adapts to
            // the destination. Server with a non-UNC folder resets it to the UNC prefix, Folder
            // with a UNC folder resets it to Documents, and Email is kept. Without the flag, as
            // after a folder edit, the destination adapts to the folder instead. Setting
            // FolderDestination here re-enters this method through that setter.
            var scanDestination = value;

            if (ScanDestinationChanged && value == ScanDestination.Email)
            {
                scanDestination = ScanDestination.Email;
            }
            else if (ScanDestinationChanged && value == ScanDestination.Server && !IsUnc(FolderDestination))
            {
                FolderDestination = @"\\";
            }
            else if (ScanDestinationChanged && value == ScanDestination.Folder && IsUnc(FolderDestination))
            {
                FolderDestination = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            //clean scanDestination if we have a Unc Path destination
            else if (IsUnc(FolderDestination) && value == ScanDestination.Folder)
            {
                scanDestination = ScanDestination.Server;
            }
            else if (!IsUnc(FolderDestination) && value == ScanDestination.Server)
            {
                scanDestination = ScanDestination.Folder;
            }

            return scanDestination;
        }


        public static bool HasWritePermissionOnDir(string path)
        {
            // Tests writability by creating and deleting a subfolder named QSTTemp; any exception
            // counts as no permission. If a non-empty QSTTemp already exists, Directory.Delete
            // throws and the result is false.
            var tempFolderName = "QSTTemp";
            var tempFolder = Path.Combine(path, tempFolderName);
            try
            {
                Directory.CreateDirectory(tempFolder);
                Directory.Delete(tempFolder);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool HasInvalidFilenameCharacters(string fileName)
        {
            // True when the name contains a backslash, slash, colon, asterisk, question mark,
            // angle bracket, double quote or vertical bar.
            return !(!fileName.Contains("\\") && !fileName.Contains("/") && !fileName.Contains(":") && !fileName.Contains("*")
                   && !fileName.Contains("?") && !fileName.Contains("<") && !fileName.Contains(">") && !fileName.Contains("\"")) || fileName.Contains("|");
        }

        public static bool HasInvalidDirectoryCharacters(string path)
        {
            // Same test as HasInvalidFilenameCharacters, except that backslash, slash and colon
            // are allowed, since paths need them.
            return !(!path.Contains("*")&& !path.Contains("?")&& !path.Contains("<") && !path.Contains(">") && !path.Contains("\"")) || path.Contains("|");
        }

        public bool HasChangesInProfileName()
        {
            return false;
        }

        public static bool IsUnc(string path)
        {
            try
            {
                // A root starting with two backslashes, as in \\server\share\scans, is UNC. A
                // drive-letter root is UNC when DriveInfo reports a network drive, as for a mapped
                // drive. A relative path gives an empty root, DriveInfo throws, and the catch logs
                // the error and returns false.
                if (path == null) return false;

                string pathRoot = Path.GetPathRoot(path);

                if (pathRoot.StartsWith(@"\\"))
                    return true;

                DriveInfo pathDrive = new DriveInfo(pathRoot);

                if (pathDrive.DriveType == DriveType.Network)
                    return true;
                    
            }
            catch(Exception e)
            {
                log.Error("Problem checking if path \"" + path + "\" is UNC", e);
            }

            return false;
        }

        private RelayCommand _incrementCommand;

        /// <summary>
        /// Gets the IncrementCommand.
        /// </summary>
        public RelayCommand IncrementCommand
        {
            get
            {
                return _incrementCommand
                    ?? (_incrementCommand = new RelayCommand(
                    () =>
                    {
                        Increment();
                    }));
            }
        }

        private RelayCommand _decrementCommand;

        /// <summary>
        /// Gets the DecrementCommand.
        /// </summary>
        public RelayCommand DecrementCommand
        {
            get
            {
                return _decrementCommand
                    ?? (_decrementCommand = new RelayCommand(
                    () =>
                    {
                        Decrement();
                    }));
            }
        }

        private void Increment()
        {
            // Steps Quality by one through its clamping setter, so Increment stops at 100 and
            // Decrement stops at 0.
            Quality = Quality + 1;
        }

        private void Decrement()
        {
            Quality = Quality - 1;
        }

        private RelayCommand _browseFolderCommand;

        /// <summary>
        /// Gets the BrowseFolderCommand.
        /// </summary>
        public RelayCommand BrowseFolderCommand
        {
            get
            {
                return _browseFolderCommand
                    ?? (_browseFolderCommand = new RelayCommand(
                    () =>
                    {
                        ExecuteBrowseFolderCommand();
                    }));
            }
        }

        private void ExecuteBrowseFolderCommand()
        {
            string path = "";
            // Folder, or Email with a local copy, opens the local folder browser at the current
            // path. Server opens the network browser. Email without a local copy opens nothing,
            // leaving path empty.
            if (ScanDestination.Equals(ScanDestination.Folder) || (ScanDestination.Equals(ScanDestination.Email) && SaveLocalCopy))
            {
                path = _dialogUtilities.ShowFolderBrowserDialog(FolderDestination);
            }
            else if (ScanDestination.Equals(ScanDestination.Server))
            {
                path = _dialogUtilities.ShowNetworkFolderBrowserDialog();
            }
            // An empty or whitespace result, as from a cancelled dialog, keeps the current folder.
            // Assigning through the property cleans the path and may switch the destination
            // between Folder and Server.
            if (!string.IsNullOrWhiteSpace(path))
            {
                FolderDestination = path;
            }
        }

        /// <summary>
        /// The <see cref="Id" /> property's name.
        /// </summary>
        public const string IdPropertyName = "Id";

        private string _id = "";

        /// <summary>
        /// Gets the Id property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                Set(IdPropertyName, ref _id, value);
            }
        }

        /// <summary>
        /// Reloads the <see cref="Profile"/>
        /// </summary>
        /// <param name="profileName"></param>
        public void ReloadProfile(string profileName)
        {
            // The name is trimmed so lookups and the built-in name comparisons below match.
            // IsChangesFromReload stays true until the end; this mutes error dialogs and
            // has-changes messages, and it makes exposure and contrast send 0 to the driver.
            profileName = profileName.Trim();

            IsChangesFromReload = true;

            log.Debug("Reloading profile: " + profileName);

            // The snapshot must be taken before any list builder or Get* fallback runs, since all
            // of them read it.
            _possibleValues = _twainSettingsServices.GetPossibleValues();
            // OriginalFileName records which stored profile the later comparisons, discards and
            // saves refer to.
            OriginalFileName = profileName;

            var listScanDestinations = GetScanDestinations();
            var listFileFormats = GetFileFormats();

            // Built-in profiles restrict the choices. Scan to Folder drops Email, Scan to Email
            // keeps only Email, and Scan to PDF keeps only the PDF formats. Destinations are
            // matched by localized label and formats by key.
            if (_profileServices.GetDefaultProfilesName().Contains(profileName))
            {
                if (profileName.Equals(Resource.SCAN_TO_FOLDER, StringComparison.OrdinalIgnoreCase))
                {
                    listScanDestinations.Remove(listScanDestinations.Find(x => x.Value == ScanDestination.Email.ToLocalizedString()));
                }
                else if (profileName.Equals(Resource.SCAN_TO_EMAIL, StringComparison.OrdinalIgnoreCase))
                {
                    listScanDestinations.Remove(listScanDestinations.Find(x => x.Value == ScanDestination.Folder.ToLocalizedString()));
                    listScanDestinations.Remove(listScanDestinations.Find(x => x.Value == ScanDestination.Server.ToLocalizedString()));
                }
                else if (profileName.Equals(Resource.SCAN_TO_PDF, StringComparison.OrdinalIgnoreCase))
                {
                    listFileFormats.Remove(listFileFormats.Find(x => x.Key == FileFormat.Multi_Page_TIFF));
                    listFileFormats.Remove(listFileFormats.Find(x => x.Key == FileFormat.TIFF));
                    listFileFormats.Remove(listFileFormats.Find(x => x.Key == FileFormat.JPEG));
                    listFileFormats.Remove(listFileFormats.Find(x => x.Key == FileFormat.Microsoft_XPS));
                }
            }

            ScanDestinations = listScanDestinations;
            FileFormats = listFileFormats;

            PDFAs = GetPDFAs();
            AfterScanEvents = _profileServices.GetAfterScanEvents();
            CompressionQualities = GetCompressionQualities();
            ProfileName = profileName;

            var currentProfile = _profileServices.LoadProfile(ProfileName);

            // For built-in profiles, the stored OriginalSize is replaced by A4 when a new Profile
            // reports IsMetric, or by Max otherwise. HasChangesInProfileSettings applies the same
            // substitution, so the later comparison stays even.
            if(currentProfile != null && _profileServices.IsProfileDefault(ProfileName))
            {
                var defaultProfile = new QuickScanToolModels.Profile.Profile();
                currentProfile.OriginalSize = defaultProfile.IsMetric() ? OriginalSize.A4 : OriginalSize.Max;
            }

            // Specify each because constructor of Profile requires a certain order  
            // of the assignation of the atributes and the api is improper.
            if (currentProfile == null)
            {
                // With no stored profile, the lists stay filled but the values are left as they
                // were, and the reload flag is cleared.
                IsChangesFromReload = false;
                return;
            }

            // The order of assignments matters. FileFormat runs its format checks before
            // ReloadProfileAdvanceSettings applies the scanner settings. FolderDestination comes
            // after ScanDestination, because its setter re-derives the destination from the path.
            Id = currentProfile.Id;
            FileName = currentProfile.FileName;
            FileFormat = currentProfile.FileFormat;
            FileSeparation = currentProfile.FileSeparation;
            SpeedPriority = currentProfile.SpeedPriority;
            Quality = currentProfile.Quality;
            PDFA = currentProfile.PDFA;
            ScanDestination = currentProfile.ScanDestination;
            SaveLocalCopy = currentProfile.SaveLocalCopy;
            FolderDestination = currentProfile.FolderDestination;
            AfterScanEvent = currentProfile.AfterScanEvent;
            ReloadProfileAdvanceSettings(currentProfile);
            // Computed properties have no backing fields, so they are announced explicitly once
            // all values are in place.
            this.RaisePropertyChanged(IsSaveEnabledPropertyName);
            this.RaisePropertyChanged(IsSaveLocalCopyShownPropertyName);
            this.RaisePropertyChanged(IsSaveSettingsEnabledPropertyName);
            this.RaisePropertyChanged(IsProfileDefaultPropertyName);
            this.RaisePropertyChanged(IsAfterScanningOpenTheFileEnabledPropertyName);
            this.RaisePropertyChanged(IsScanDestinationShownPropertyName);

            // Clearing the flag re-enables dialogs and change messages; only after that is the
            // profile-loaded message broadcast.
            IsChangesFromReload = false;
            CommonMessages.SendProfileLoadedMessage();

            log.Debug("Finished reloading profile");
        }

        /// <summary>
        /// Returns a <see cref="Profile"/> based on the <see cref="ScanSettingViewModel"/> information
        /// </summary>
        /// <returns></returns>
        public Profile GetProfile()
        {
            // A snapshot of the current values. Preview-only fields such as rotation and crop are
            // left out; ExecuteStartPreview adds them afterwards.
            return new Profile
            {
                // Specify each because constructor of Profile requires a certain order  
                // of the assignation of the atributes and the api is improper.
                Id = Id,
                FileName = FileName,
                ProfileName = ProfileName,
                ScanDestination = ScanDestination,
                FileFormat = FileFormat,
                FileSeparation = FileSeparation,
                SpeedPriority = SpeedPriority,
                Quality = Quality,
                CompressionQuality = CompressionQuality,
                PDFA = PDFA,
                SaveLocalCopy = SaveLocalCopy,
                FolderDestination = FolderDestination,
                AfterScanEvent = AfterScanEvent,
                OriginalSize = OriginalSize,
                OriginalOrientation = OriginalOrientation,
                FeedMethod = FeedMethod,
                SendingSize = SendingSize,
                Resolution = Resolution,
                ColorSettings = ColorSettings,
                Exposure = Exposure,
                ExposureRange = (Range)ExposureRange,
                ImageQuality = ImageQuality,
                ContrastRange = (Range)ContrastRange,
            };
        }
        /// <summary>
        /// Reloads Advance Settings from <see cref="Profile"/>
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="reloadAll"></param>
        public void ReloadProfileAdvanceSettings(Profile profile, bool reloadAll = true)
        {
            // Full path: the lists are rebuilt from the snapshot, and each stored value goes
            // through its Get* fallback and then its setter. The driver therefore receives every
            // setting, and unsupported values become the first supported one.
            if (reloadAll)
            {
                OriginalSizes = GetOriginalSizes();
                SendingSizes = GetSendingSizes();
                FeedMethods = GetFeedMethods();
                Resolutions = GetResolutions();
                ImageQualities = GetImageQualities();
                OriginalSize = GetOriginalSize(profile.OriginalSize);
                SendingSize = GetSendingSize(profile.SendingSize);
                FeedMethod = GetFeedMethod(profile.FeedMethod);
                OriginalOrientation = GetOriginalOrientation(profile.OriginalOrientation);
                Resolution = GetResolution(profile.Resolution);
                ImageQuality = GetImageQuality(profile.ImageQuality);
                CompressionQuality = profile.CompressionQuality;
                ColorSettings = GetColorSettings(profile.ColorSettings);
                Exposure = GetExposure(profile.Exposure);
                // The range takes its min, max and step from the driver. The profile's value is
                // kept when it lies inside the driver's range; otherwise the driver's current
                // value is used. Example: range -3..3 with a stored 5 uses the driver value. The
                // range is assigned before ExposureValue because that setter writes into it.
                ExposureRange = new RangeViewModel
                {
                    Max = _possibleValues.ExposureRange.Max,
                    Min = _possibleValues.ExposureRange.Min,
                    Value = (profile.ExposureRange.Value <= _possibleValues.ExposureRange.Max && profile.ExposureRange.Value >= _possibleValues.ExposureRange.Min) ? profile.ExposureRange.Value : _possibleValues.ExposureRange.Value,
                    Step = _possibleValues.ExposureRange.Step,
                };
                ExposureValue = (int)ExposureRange.Value;
                ImageQuality = GetImageQuality(profile.ImageQuality);

                // Built like the exposure range: driver limits, with the stored value kept only
                // when it lies inside them. Assigned before ContrastValue, whose setter writes
                // into it.
                ContrastRange = new RangeViewModel
                {
                    Max = _possibleValues.ContrastRange.Max,
                    Min = _possibleValues.ContrastRange.Min,
                    Value = (profile.ContrastRange.Value <= _possibleValues.ContrastRange.Max && profile.ContrastRange.Value >= _possibleValues.ContrastRange.Min) ? profile.ContrastRange.Value : _possibleValues.ContrastRange.Value,
                    Step = _possibleValues.ContrastRange.Step,
                };
                ContrastValue = (int)ContrastRange.Value;
                // ColorSettings is applied again after ContrastValue, so the monochrome contrast
                // check in ColorSettingsSettings sees the restored contrast.
                ColorSettings = GetColorSettings(profile.ColorSettings);
                return;
            }

            // Partial path, used after scanning and preview. The current values are re-sent to the
            // driver in this order without rebuilding the lists, and ExposureAuto is derived from
            // the stored Exposure.
            OriginalOrientation = GetOriginalOrientation(profile.OriginalOrientation);
            FeedMethod = GetFeedMethod(profile.FeedMethod);
            OriginalSize = GetOriginalSize(profile.OriginalSize);
            SendingSize = GetSendingSize(profile.SendingSize);
            ColorSettings = GetColorSettings(profile.ColorSettings);
            ExposureAuto = profile.Exposure == Exposure.Auto ? true : false;
        }

        /// <summary>
        /// The <see cref="IsProfileDefault" /> property's name.
        /// </summary>
        public const string IsProfileDefaultPropertyName = "IsProfileDefault";

        /// <summary>
        /// Set by the FULLSLOTPROFILE message and cleared by VACANTSLOTPROFILE. When true, changes
        /// to a built-in profile are not offered for saving on close or on a profile switch.
        /// </summary>
        private bool _isProfileSlotsFull = false;

        private bool _isProfileDefault = false;
        
        /// <summary>
        /// Gets the IsProfileDefault property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsProfileDefault
        {
            get
            {
                // Asks the profile service on every read, based on the current ProfileName.
                return _profileServices.IsProfileDefault(ProfileName);
            }

            set
            {
                Set(ref _isProfileDefault, value);
            }
        }

        /// <summary>
        /// The <see cref="IsChangesFromReload" /> property's name.
        /// </summary>
        public const string IsChangesFromReloadPropertyName = "IsChangesFromReload";

        /// <summary>
        /// True while ReloadProfile, or the High_Compression_PDF branch of ExposureRangeSettings,
        /// is applying values. Setters check it to stay silent.
        /// </summary>
        private bool _IsChangesFromReload = false;

        /// <summary>
        /// Gets the IsChangesFromReload property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsChangesFromReload
        {
            get
            {
                return _IsChangesFromReload;
            }

            set
            {
                Set(ref _IsChangesFromReload, value);
            }
        }

        /// <summary>
        /// The <see cref="IsSaveEnabled" /> property's name.
        /// </summary>
        public const string IsSaveEnabledPropertyName = "IsSaveEnabled";

        /// <summary>
        /// Gets the IsSaveEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsSaveEnabled
        {
            get
            {
                // Disabled during a reload. Otherwise it loads the stored profile and compares it,
                // so each read touches storage.
                if (IsChangesFromReload)
                {
                    return false;
                }
                return HasChangesInProfileSettings();
            }
        }


        public QuickScanToolModels.Profile.Validate ValidateProfile(QuickScanToolModels.Profile.Profile profile)
        {
            // A missing or whitespace-only file name is rejected before any folder check.
            if (profile.FileName is null || !(profile.FileName.Trim().Length > 0))
            {
                return QuickScanToolModels.Profile.Validate.ERROR_INVALID_NAME;
            }

            // Email without a local copy needs no folder, so the folder checks are skipped.
            // Otherwise they run in order: empty path, more than 191 characters, folder missing,
            // folder not writable, and the first failure is returned. Example: Email with
            // SaveLocalCopy and a missing folder gives DIRECTORY_NOT_FOUND.
            if (profile.ScanDestination == ScanDestination.Email && !profile.SaveLocalCopy)
            {
            }
            else
            {
                if (profile.FolderDestination is null || !(profile.FolderDestination.Length > 0))
                {
                    return QuickScanToolModels.Profile.Validate.ERROR_INVALID_DESTINATION;
                }
                if (profile.FolderDestination.Length > 191)
                {
                    return QuickScanToolModels.Profile.Validate.ERROR_INVALID_DESTINATION_LENGTH_EXCEEDED;
                }
                if (!Directory.Exists(profile.FolderDestination))
                {
                    return QuickScanToolModels.Profile.Validate.DIRECTORY_NOT_FOUND;
                }
                if (!HasWritePermissionOnDir(profile.FolderDestination))
                {
                    return QuickScanToolModels.Profile.Validate.NO_PERMISSION;
                }
            }
            return QuickScanToolModels.Profile.Validate.OK;
        }
        /// <summary>
        /// Verifies whether the <see cref="Profile"/> has changes in profile settings
        /// </summary>
        /// <returns></returns>
        public bool HasChangesInProfileSettings()
        {

            // Compares against the stored copy of the profile that was loaded. If no stored copy
            // exists, nothing counts as changed.
            var profileOriginal = _profileServices.LoadProfile(OriginalFileName);
            if(profileOriginal == null)
            {
                return false;
            }

            // Set same default values to both profiles so that they're comparable
            if (_profileServices.IsProfileDefault(ProfileName))
            {
                var defaultProfile = new QuickScanToolModels.Profile.Profile();
                profileOriginal.OriginalSize = defaultProfile.IsMetric() ? OriginalSize.A4 : OriginalSize.Max;
            }

            // check whether the settings between the original and modified profile are equals
            bool areProfilesEquals = profileOriginal.Equals(GetProfile());

            // A blank file name forces the settings to count as equal, so in that case only a name
            // change can report changes.
            if (string.IsNullOrWhiteSpace(FileName))
            {
                areProfilesEquals = true;
            }

            // string.Compare here is case-sensitive, so renaming scan to Scan counts as a change.
            // Example: identical settings but ProfileName A2 after loading A gives true.
            bool namesDiffer = (string.Compare(OriginalFileName.ToString(), ProfileName.ToString()) != 0);


            if (!(areProfilesEquals) || (namesDiffer != false))
                return true;
            return false;
        }

        /// <summary>
        /// Resets the value for the current profile settings
        /// </summary>
        public void DiscardChanges()
        {
            // Reloads the stored profile under its loaded name, replacing every edited value and
            // clearing the name edit as well.
            ReloadProfile(OriginalFileName);
        }

        private void ExecuteStartScan()
        {
            // The scan window receives the profile from the locator's instance, while validation
            // and the after-scan re-apply use this instance's GetProfile.
            ScanSettingViewModel vm = ViewModelLocator.Instance.ScanSettingViewModel;
            var profile = GetProfile();

            var validate = ValidateProfile(profile);

            if (validate == Validate.OK)
            {
                bool success = true;
                bool showErrorMessage = false;
                // For email destinations, the mail client check decides. With showErrorMessage
                // set, the error is shown and the scan stops; otherwise the user may close the
                // mail client and continue. A refusal leaves showErrorMessage false, so the
                // generic scan error follows below.
                if (profile.ScanDestination == ScanDestination.Email)
                {
                    var email = new SendToEmail();
                    var errorText = "";
                    var errorTitle = "";
                    var errorMessageShow = "";
                    var error = email.CantAttach(out errorText, out errorMessageShow, out showErrorMessage, out errorTitle);
                    if (error)
                    {
                        if (showErrorMessage)
                        {
                            _dialogUtilities.ShowErrorMessageBoxDialog(errorText + errorMessageShow);
                            success = false;
                        }
                        else
                        {
                            var dialogConfirmation = _dialogUtilities.ShowConfirmationDialog(errorText + errorMessageShow);
                            if (dialogConfirmation == DialogResult.YES)
                            {
                                email.CloseDefaultMailClient();
                                success = true;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                    }
                }

                if (success)
                {
                    // Any dialog result other than YES is reported as a scan problem. Afterwards
                    // the settings are re-sent to the driver without rebuilding the lists.
                    if (_dialogUtilities.ShowScanWindow(vm.GetProfile()) != DialogResult.YES)
                    {
                        _dialogUtilities.ShowErrorMessageBoxDialog(Resource.ERR_SCAN_PROBLEM_OCCURRED);
                    }
                    ReloadProfileAdvanceSettings(GetProfile(), false);
                }
                else
                {
                    if (!showErrorMessage)
                    {
                        _dialogUtilities.ShowErrorMessageBoxDialog(Resource.ERR_SCAN_PROBLEM_OCCURRED);
                    }
                }
            }
            else
            {
                _dialogUtilities.ShowErrorMessageBoxDialog(validate.ToLocalizedString());
            }
        }

        private void ExecuteStartPreview()
        {
            ScanSettingViewModel vm = ViewModelLocator.Instance.ScanSettingViewModel;
            var profile = GetProfile();
            var validate = ValidateProfile(profile);

            if (validate == Validate.OK)
            {
                bool success = true;
                bool showErrorMessage = false;
                if (profile.ScanDestination == ScanDestination.Email)
                {
                    var email = new SendToEmail();
                    var errorText = "";
                    var errorTitle = "";
                    var errorMessageShow = "";
                    var error = email.CantAttach(out errorText, out errorMessageShow, out showErrorMessage, out errorTitle);
                    if (error)
                    {
                        if (showErrorMessage)
                        {
                            _dialogUtilities.ShowErrorMessageBoxDialog(errorText + errorMessageShow);
                            success = false;
                        }
                        else
                        {
                            var dialogConfirmation = _dialogUtilities.ShowConfirmationDialog(errorText + errorMessageShow);
                            if (dialogConfirmation == DialogResult.YES)
                            {
                                email.CloseDefaultMailClient();
                                success = true;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                    }
                }

                if (success)
                {
                    // The first window runs in preview mode, and only a YES result opens the
                    // preview dialog. When the user applies the preview, the rotation, the flips
                    // from negative scale factors and the crop rectangle, cast to int, are added
                    // to a fresh profile, and a full scan starts.
                    var dialogResult = _dialogUtilities.ShowScanWindow(profile, true);
                    if (dialogResult == DialogResult.YES)
                    {
                        var previewViewModel = _dialogUtilities.ShowPreviewDialog();
                        if(previewViewModel.applyPreview)
                        {
                            profile = vm.GetProfile();
                            profile.AngleRotation = (int)previewViewModel.rotation;
                            profile.FlipVertical = previewViewModel.scaleX < 0;
                            profile.FlipHorizontal = previewViewModel.scaleY < 0;
                            profile.Crop = previewViewModel.cropChecked;
                            profile.CropX = (int)previewViewModel.rectangle.X;
                            profile.CropY = (int)previewViewModel.rectangle.Y;
                            profile.CropWidth = (int)previewViewModel.rectangle.Width;
                            profile.CropHeight = (int)previewViewModel.rectangle.Height;
                            _dialogUtilities.ShowScanWindow(profile);
                        }
                    }
                    
                    // Settings are re-sent to the driver whether or not the preview was applied.
                    ReloadProfileAdvanceSettings(GetProfile(), false);
                }
                else
                {
                    if (!showErrorMessage)
                    {
                        _dialogUtilities.ShowErrorMessageBoxDialog(Resource.ERR_SCAN_PROBLEM_OCCURRED);
                    }
                }
            }
            else
            {
                _dialogUtilities.ShowErrorMessageBoxDialog(validate.ToLocalizedString());
            }
        }

        private void ExecuteWindowClosing()
        {
            // Temporary scan data under the common application data folder is deleted before the
            // save check runs.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalrovik\\Quick Scan\\TempData");
            if (Directory.Exists(folder))
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (IOException)
                {
                    // A file still open in the folder keeps it; closing goes on to the save prompt.
                }
            }

            bool isDefaultProfile = _profileServices.IsProfileDefault(OriginalFileName);

            // The save prompt appears only when the settings changed and something was loaded from
            // the driver. It is also skipped for a built-in profile when all profile slots are
            // full.
            if (HasChangesInProfileSettings() && !(isDefaultProfile && _isProfileSlotsFull) && !IsSettingsEmpty())
            {
                var profile = GetProfile();

                string newProfileName = ProfileName;

                DialogResult result;
                // A built-in profile is never overwritten; its changes go to the next free profile
                // name. A user profile is deleted and rewritten, keeping the old file name when
                // ProfileName was left blank.
                if (isDefaultProfile)
                {
                    newProfileName = _profileServices.GetNextAvailableProfileName("");
                    result = _dialogUtilities.ShowSaveAsConfirmationDialog(string.Format(Resource.CONFIRMATION_SAVE_DEFAULT_PROFILE, newProfileName));
                }
                else
                {
                    result = _dialogUtilities.ShowSaveConfirmationDialog(Resource.CONFIRMATION_SAVE_CHANGES);
                }

                if (result == DialogResult.YES)
                {
                    if (!isDefaultProfile)
                    {
                        _profileServices.DeleteProfile(OriginalFileName);

                        if (ProfileName is null || !(ProfileName.Length > 0))
                        {
                            newProfileName = OriginalFileName;
                        }
                    }

                    _profileServices.SaveProfile(profile, newProfileName);
                    CommonMessages.SendRefreshProfilesMessage();
                }
            }
        }

        private void ExecuteAddNewProfileCommand()
        {
            // Unsaved changes are offered for saving before the new-profile dialog opens. The
            // dialog opens in every case.
            if(HasChangesInProfileSettings() && !IsSettingsEmpty()) {

                bool isDefaultProfile = _profileServices.IsProfileDefault(OriginalFileName);

                var profile = GetProfile();

                string newProfileName = ProfileName;

                DialogResult result;
                if (isDefaultProfile)
                {
                    newProfileName = _profileServices.GetNextAvailableProfileName("");
                    result = _dialogUtilities.ShowSaveAsConfirmationDialog(string.Format(Resource.CONFIRMATION_SAVE_DEFAULT_PROFILE, newProfileName));
                }
                else
                {
                    result = _dialogUtilities.ShowSaveConfirmationDialog(Resource.CONFIRMATION_SAVE_CHANGES);
                }

                if (result == DialogResult.YES)
                {

                    // The snapshot taken above is what gets saved, so reloading the built-in
                    // profile first does not lose the edits. The add message goes out before the
                    // save; the new profile is then reloaded and selected.
                    if (isDefaultProfile)
                    {
                        DiscardChanges();
                    }
                    else
                    {
                        _profileServices.DeleteProfile(OriginalFileName);
                        if (ProfileName is null || !(ProfileName.Length > 0))
                        {
                            newProfileName = OriginalFileName;
                        }
                    }
                

                    Messenger.Default.Send(new AddProfileMessage(newProfileName));

                    _profileServices.SaveProfile(profile, newProfileName);
                    ReloadProfile(newProfileName);
                    CommonMessages.SendRefreshProfilesMessage();
                    Messenger.Default.Send(new SetSelectedProfileMessage(newProfileName));
                }
                else
                {
                    // Declining the prompt drops the edits by reloading the stored profile.
                    DiscardChanges();
                }
            }

            _dialogUtilities.ShowNewProfileDialog(_profileServices.GetNextAvailableProfileName(""));
        }

        private RelayCommand _saveAsProfileCommand;

        /// <summary>
        /// Gets the SaveAsProfileCommand.
        /// </summary>
        public RelayCommand SaveAsProfileCommand
        {
            get
            {
                return _saveAsProfileCommand
                    ?? (_saveAsProfileCommand = new RelayCommand(
                    () =>
                    {
                        ExecuteSaveAsProfileCommand();
                    }));
            }
        }

        private void ExecuteSaveAsProfileCommand()
        {
            // An edited, non-blank name that differs from the loaded one seeds the suggested name.
            // Otherwise null is passed and the service picks the name.
            var unsaved_name = ProfileName != OriginalFileName && ProfileName.Trim().Length > 0 ? ProfileName : null;

            var profile = GetProfile();
            profile.ProfileName = _profileServices.GetNextAvailableProfileName(unsaved_name);
            _dialogUtilities.ShowSaveAsProfileDialog(profile);
        }

        private void ExecuteSaveProfileCommand()
        {
            bool openErrorWindow = false;
            var errorMessage = "";
            // A blank name, or a name that already belongs to another profile (compared
            // case-insensitively with the loaded name), shows an error and saves nothing.
            if (ProfileName is null || !(ProfileName.Trim().Length > 0))
            {
                openErrorWindow = true;
                errorMessage = Resource.ERR_PROFILE_NAME;
            }
            else if (_profileServices.ProfileExists(ProfileName))
            {
                if (!OriginalFileName.Equals(ProfileName,StringComparison.OrdinalIgnoreCase))
                {
                    openErrorWindow = true;
                    errorMessage = Resource.ERR_PROFILE_NAME_ALREADY_EXISTS;
                }
            }
            if (openErrorWindow)
            {
                _dialogUtilities.ShowErrorMessageBoxDialog(errorMessage);
            }
            else
            {
                // The old file is deleted before saving, so a rename does not leave a copy behind.
                // If the saved profile was the favourite, the favourite follows the new name.
                // OriginalFileName then moves to the new name, so later comparisons read the file
                // just written.
                _profileServices.DeleteProfile(OriginalFileName);
                var profile = GetProfile();
                _profileServices.SaveProfile(profile, ProfileName);
                CommonMessages.SendSetSelectedProfileMessage(profile.ProfileName);
                CommonMessages.SendRefreshProfilesMessage();
                if (OriginalFileName.Equals(_favoriteProfile, StringComparison.OrdinalIgnoreCase))
                {
                    CommonMessages.SendSetFavoriteProfileMessage(ProfileName);
                }
                CommonMessages.SendSetSelectedProfileMessage(ProfileName);
                CommonMessages.SendProfileLoadedMessage();
                OriginalFileName = ProfileName;
                SendNoChangesInProfileMessage();
            }
        }

        #region Messages

        /// <summary>
        /// Set by SetFavoriteProfileMessage and compared case-insensitively on save, so the
        /// favourite is carried through a rename.
        /// </summary>
        private string _favoriteProfile = "";
        /// <summary>
        /// Re-entry guard for profile selection: messages that arrive while one is being handled
        /// are dropped, not queued.
        /// </summary>
        private bool _selectingProfile = false;
        /// <summary>
        /// Static, so all instances share it; both the save prompt and the reload in
        /// HandleSetSelectedProfileMessage take it. DiscardChanges can call ReloadProfile while the
        /// lock is held, which works because a lock is re-entrant on the same thread.
        /// </summary>
        private static readonly object _selectProfileLock = new object();
        /// <summary>
        /// Registers the <see cref="ViewModelBase"/> to receive
        /// <see cref="GenericActionMessage"/>, <see cref="SetSelectedProfileMessage"/>
        /// and <see cref="SetFavoriteProfileMessage"/>.
        /// </summary>
        private void RegisterReceivers()
        {
            // This instance also receives the GenericActionMessage values it sends itself, such as
            // HASCHANGESINPROFILE, and HandleGenericMessage ignores those through its default
            // case.
            Messenger.Default.Register<GenericActionMessage>(this, HandleGenericMessage);

           
            // The handler is async, and the delegate passed to BeginInvoke is an async lambda cast
            // to Action. Awaiting BeginInvoke therefore waits only until the lambda reaches its
            // first await. That is why _selectingProfile is cleared inside the lambda, after
            // HandleSetSelectedProfileMessage has finished.
            Messenger.Default.Register<SetSelectedProfileMessage>(this, async (message) =>
            {
                if (_selectingProfile) return;
                _selectingProfile = true;

                await App.Current.MainWindow.Dispatcher.BeginInvoke((Action)(async () =>
                {
                    // The change state is cleared before the save prompt and the reload run.
                    SendNoChangesInProfileMessage();
                    await HandleSetSelectedProfileMessage(message);
                    _selectingProfile = false;
                }));
            });
            Messenger.Default.Register<SetFavoriteProfileMessage>(this, HandleSetFavoriteProfileMessage);
        }

        /// <summary>
        /// Handles a <see cref="SetSelectedProfileMessage"/> from another place
        /// in the application.
        /// </summary> 
        /// <param name="message">
        /// Holds the name of the profile that should be loaded.
        /// </param>
        private async Task HandleSetSelectedProfileMessage(SetSelectedProfileMessage message)
        {
            // make sure to lock
            lock (_selectProfileLock)
            {
                // first save the currently selected profile if it has changes
                if (HasChangesInProfileSettings() && !IsSettingsEmpty())
                {
                    // Uses the loaded name, not the edited one, to decide whether the profile
                    // being left is built in.
                    bool isDefaultProfile = _profileServices.IsProfileDefault(OriginalFileName);

                    var profile = GetProfile();

                    string newProfileName = ProfileName;

                    // A built-in profile with free slots offers to save the edits under the next
                    // free name. With all slots full, no prompt appears, and the edits are dropped
                    // by the reload below.
                    if (isDefaultProfile && !_isProfileSlotsFull)
                    {
                        newProfileName = _profileServices.GetNextAvailableProfileName("");
                        var result = _dialogUtilities.ShowSaveAsConfirmationDialog(string.Format(Resource.CONFIRMATION_SAVE_DEFAULT_PROFILE, newProfileName));

                        if (result == DialogResult.YES)
                        {
                            DiscardChanges();
                            _profileServices.SaveProfile(profile, newProfileName);
                            CommonMessages.SendRefreshProfilesMessage();
                        }
                    }
                    else if (!isDefaultProfile)
                    {
                        var result = _dialogUtilities.ShowSaveConfirmationDialog(Resource.CONFIRMATION_SAVE_CHANGES);

                        if (result == DialogResult.YES)
                        {
                            _profileServices.DeleteProfile(OriginalFileName);

                            // The edited name is used unless it is blank or another profile
                            // already has it; in that case the edits go back under the loaded
                            // name. Example: renaming A to an existing B saves as A.
                            if (!(ProfileName != null && ProfileName.Length > 0) || _profileServices.ProfileExists(ProfileName))
                            {
                                newProfileName = OriginalFileName;
                            }

                            // The snapshot taken before the prompt is what gets saved;
                            // DiscardChanges only resets the view model's values.
                            DiscardChanges();
                            _profileServices.SaveProfile(profile, newProfileName);
                            CommonMessages.SendRefreshProfilesMessage();
                        }
                    }
                }
            }

            // An empty target name ends the handler after the save prompt, without loading
            // anything.
            if (string.IsNullOrEmpty(message.ProfileName))
                return;

            // C# does not allow await inside a lock body, so the prompt and the reload each take
            // the shared lock separately. ReloadProfile runs on the UI thread, after the prompt, so
            // it never interleaves with the setters that the window calls.
            await App.Current.MainWindow.Dispatcher.InvokeAsync(() =>
            {
                // new profile
                lock (_selectProfileLock)
                {
                    ReloadProfile(message.ProfileName);
                }
            });
        }

        private void HandleSetFavoriteProfileMessage(SetFavoriteProfileMessage message)
        {
            _favoriteProfile = message.ProfileName;
        }
        
        /// <summary>
        /// Handles a <see cref="GenericActionMessage"/> from another place
        /// in the application.
        /// </summary> 
        /// <param name="message">The action to perform.</param>
        private void HandleGenericMessage(GenericActionMessage message)
        {
            // The slot messages update only _isProfileSlotsFull, which closing and profile
            // switching read. RELOADPROFILE reloads by the current ProfileName, which can differ
            // from OriginalFileName after an unsaved rename.
            switch (message)
            {
                case GenericActionMessage.FULLSLOTPROFILE:
                    _isProfileSlotsFull = true;
                    break;
                case GenericActionMessage.VACANTSLOTPROFILE:
                    _isProfileSlotsFull = false;
                    break;
                case GenericActionMessage.STARTSCAN:
                    ExecuteStartScan();
                    break;
                case GenericActionMessage.STARTPREVIEW:
                    ExecuteStartPreview();
                    break;
                case GenericActionMessage.WINDOWCLOSING:
                    ExecuteWindowClosing();
                    break;
                case GenericActionMessage.RELOADPROFILE:
                    ReloadProfile(ProfileName);
                    break;
                case GenericActionMessage.ADDNEWPROFILE:
                    ExecuteAddNewProfileCommand();
                    break;
                case GenericActionMessage.SAVEPROFILE:
                    ExecuteSaveProfileCommand();
                    break;
                case GenericActionMessage.SAVEASPROFILE:
                    ExecuteSaveAsProfileCommand();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unregisters the <see cref="ViewModelBase"/> from
        /// the <see cref="Messenger"/> to not receive
        /// <see cref="SetSelectedProfileMessage"/> and <see cref="SetFavoriteProfileMessage"/>.
        /// </summary>
        private void UnregisterReceivers()
        {
            Messenger.Default.Unregister<SetSelectedProfileMessage>(this);
            Messenger.Default.Unregister<SetFavoriteProfileMessage>(this);
        }

        private void SendHasChangesInProfileMessage()
        {
            // Suppressed while a reload applies values, so loading a profile does not mark it as
            // edited.
            if (!IsChangesFromReload)
            {
                Messenger.Default.Send(GenericActionMessage.HASCHANGESINPROFILE);
            }
        }

        private void SendNoChangesInProfileMessage()
        {
            // Sent unconditionally, after a save and before a profile switch, to clear the edited
            // state.
            Messenger.Default.Send(GenericActionMessage.NOCHANGESINPROFILE);
        }
        #endregion

        /// <summary>
        /// Initializes new instance of <see cref="ScanSettingViewModel"/>
        /// </summary>
        public ScanSettingViewModel(IProfilesServices profilesServices, IDialogUtilities dialogUtilities, ITwainSettingsServices twainSettingsServices)
        {
            log.Debug("Initializing ScanSettingViewModel");

            // No profile is loaded here, so _possibleValues stays null and the lists stay empty
            // until ReloadProfile runs.
            RegisterReceivers();

            _profileServices = profilesServices;
            _dialogUtilities = dialogUtilities;
            _twainSettingsServices = twainSettingsServices;

            log.Debug("ScanSettingViewModel finished initializing");
        }
    }
}
