/*
 * Builds a Microsoft.Extensions.DependencyInjection container at start-up and shows the main
 * window resolved from it. The services are singletons shared by every view model. View models and
 * windows are transient, so each resolution gives a new window with a new view model.
 * App.Current.Services exposes the container to the rest of the program.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using TwainDriverSettings.Service;
using TwainDriverSettings.Services;
using TwainDriverSettings.ViewModels;
using TwainDriverSettings.Views;
using TwainDriverSettings.Views.Dialogs;

namespace TwainDriverSettings
{
    public partial class App : Application
    {
        /// <summary>
        /// Hides Application.Current with a typed version, so callers reach Services without a
        /// cast.
        /// </summary>
        public new static App Current => (App)Application.Current;

        /// <summary>
        /// Built at start-up, before any window or view model is created.
        /// </summary>
        public IServiceProvider Services { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Must come before MainWindow is resolved, which needs the container.
            Services = ConfigureServices();

            // GetService returns null for an unregistered type; MainWindow is registered below
            // with its view model as DataContext.
            MainWindow = Services.GetService<MainWindow>();
            MainWindow.Show();
        }

        private static IServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();

            // One instance of each for the app's lifetime, created on first request.
            services.AddSingleton<IMetaDataService, MetaDataService>();
            services.AddSingleton<IConfigurationFileService, ConfigurationFileService>();
            services.AddSingleton<IScannerService, ScannerService>();
            services.AddSingleton<ICryptographyService, CryptographyService>();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<INetworkDiscoveryService, NetworkDiscoveryService>();
            services.AddSingleton<IDeviceModelService, ScannerModelService>();

            // Transient: a new view model on every request.
            services.AddTransient<ScannerViewModel>();
            services.AddTransient<WizardViewModel>();
            services.AddTransient<AuthenticationViewModel>();
            services.AddTransient<NetworkDiscoveryViewModel>();
            services.AddTransient<ConfirmationViewModel>();
            services.AddTransient<AboutViewModel>();

            // Each dialog gets a new view model, which registers for its messages when created.
            services.AddTransient(sp => new MainWindow { DataContext = sp.GetService<ScannerViewModel>() });
            services.AddTransient(sp => new WizardDlg { DataContext = sp.GetService<WizardViewModel>() });
            services.AddTransient(sp => new AuthenticationDlg { DataContext = sp.GetService<AuthenticationViewModel>() });
            services.AddTransient(sp => new NetworkDiscoveryDlg { DataContext = sp.GetService<NetworkDiscoveryViewModel>() });
            services.AddTransient(sp => new ConfirmationDlg { DataContext = sp.GetService<ConfirmationViewModel>() });
            services.AddTransient(sp => new AboutDlg { DataContext = sp.GetService<AboutViewModel>() });

            return services.BuildServiceProvider();
        }
    }
}
