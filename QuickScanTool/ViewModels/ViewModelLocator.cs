/*
 * The single static Instance fills the container in its private constructor, so all registration
 * happens once, on first use of Instance.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using QuickScanToolServices;

namespace QuickScanTool.ViewModels
{
    /// <summary>
    /// Creates the services and the view models, each once, and hands the services to them.
    /// </summary>
    public class ViewModelLocator
    {
        public static ViewModelLocator Instance { get; } = new ViewModelLocator();

        private ViewModelLocator()
        {
            // Points ServiceLocator.Current at SimpleIoc.Default, which both properties below
            // resolve through.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<IProfilesServices, ProfilesServices>();
            SimpleIoc.Default.Register<ITwainSettingsServices, TwainSettingsServices>();
            SimpleIoc.Default.Register<IDialogUtilities, DialogUtilities>();
            SimpleIoc.Default.Register<ScanSettingViewModel>();
        }

        public IProfilesServices ProfilesServices => ServiceLocator.Current.GetInstance<IProfilesServices>();

        public ScanSettingViewModel ScanSettingViewModel => ServiceLocator.Current.GetInstance<ScanSettingViewModel>();
    }
}
