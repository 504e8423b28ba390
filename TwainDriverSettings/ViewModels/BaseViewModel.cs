/*
 * Serves as the shared base for the settings view models. When any derived instance is built, a
 * field initializer resolves the metadata service from the application's service provider before
 * the constructor body runs. The constructor then fills the window title and the text-flow value.
 * It also offers a static null-or-empty check for validation attributes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel.DataAnnotations;
using TwainDriverSettings.Services;
using TwainDriverSettings.Resources;
using TwainDriverSettings.Utilities;

namespace TwainDriverSettings.ViewModels
{
    public partial class BaseViewModel : ObservableValidator
    {


        //Close Event
        #region close event

        public Action Close { get; set; }
        public string WindowText { get => windowText; set => windowText = value; }

        #endregion

        //Right to Left
        #region rtl

        [ObservableProperty]
        private string isRTL;

        #endregion


        //Branding
        #region branding
        IMetaDataService _metaDataService = App.Current.Services.GetService<IMetaDataService>();

        private string windowText;

        #endregion


        //Constructor
        public BaseViewModel()
        {

            WindowText = _metaDataService.ReturnBrand();
            IsRTL = LanguageUtilities.ReturnFlow();

        }

        //Data Validation
        #region dataval

        public static ValidationResult ValidateNullField(string value, ValidationContext context)
        {

            // Both null and "" fail with the localized required-field message, while whitespace
            // such as " " passes.
            if (string.IsNullOrEmpty(value))
            {

                return new ValidationResult(Resource.ERR_REQUIRED);

            }
            return ValidationResult.Success;

        }


        #endregion



    }
}
