/*
 * Loads the scanner model list from the model data ini file when constructed and answers lookups
 * by model name. The [MachineList] Number key gives N, and sections Machine1 through MachineN each
 * supply a MachineName and a Type, which become the entries of Model. GetScannerModel searches the
 * parsed ini again, while GetDeviceType and the IsDevice checks search the list built at
 * construction.
 */
using IniParser.Model;

using System.Collections.Generic;

using TwainDriverSettings.Models;
using TwainDriverSettings.Services;

namespace TwainDriverSettings.Service
{ 
    public class ScannerModelService : IDeviceModelService
    {
        private IniData _data;

        public List<ScannerModelModel> Model = new List<ScannerModelModel>();

        /// <summary>
        /// Resolved from App.Current.Services in the field initializer, so the container must
        /// already be built when this service is constructed.
        /// </summary>
        private readonly IConfigurationFileService _configurationFileService = (IConfigurationFileService)App.Current.Services.GetService(typeof(IConfigurationFileService));

        public ScannerModelModel scannerModel = new ScannerModelModel();

        public ScannerModelService() 
        { 
            Instantiate();
        }

        private bool Instantiate() 
        {
            _data = _configurationFileService.ReadModelData();

            AddModelsToList(int.Parse(_data["MachineList"]["Number"]));

            return true;
        }
        public List<ScannerModelModel> GetDeviceModels() 
        {
            return Model;
        }
        private bool PopulateModelObject(string machineName, string type)
        {
            Model.Add(new ScannerModelModel()
            {
                Name = machineName,
                Type = type,
            });

            return true;
        }
        private bool AddModelsToList(int machineCount)
        {
            // Lists Machine1 to MachineN, N being Number, the same range GetScannerModel searches.
            for (var machine = 1; machine <= machineCount; machine++)
            {
                PopulateModelObject(_data[string.Concat("Machine", machine)]["MachineName"],
                                    _data[string.Concat("Machine", machine)]["Type"]);
            }
            return true;
        }
        /// <summary>
        /// Returns the one shared scannerModel object and overwrites its fields on a match, so a
        /// caller that kept an earlier result sees it change. With no match, it returns whatever
        /// values the object last held.
        /// </summary>
        public ScannerModelModel GetScannerModel(string model) 
        {
            for (var machine = 1; machine < (int.Parse(_data["MachineList"]["Number"]) + 1); machine++)
            {
                if (model == _data[string.Concat("Machine", machine)]["MachineName"])
                {
                    scannerModel.Name = _data[string.Concat("Machine", machine)]["MachineName"];

                    scannerModel.Type = _data[string.Concat("Machine", machine)]["Type"];

                    return scannerModel;
                }
            }

            return scannerModel;
        } 

        public ScannerModelModel GetDeviceModel(string model) => GetScannerModel(model);

        /// <summary>
        /// Uses an exact, case-sensitive name match and returns null when no model has that name.
        /// IsDeviceSupported turns that null into false, and the three type checks also give false.
        /// </summary>
        public string GetDeviceType(string model) => Model.Find(m => m.Name == model)?.Type;

        public bool IsDeviceSupported(string model) => GetDeviceType(model) != null;

        public bool IsDeviceTwainUsb(string model) => GetDeviceType(model) == "USB";

        public bool IsDeviceTwainNetwork(string model) => GetDeviceType(model) == "Network";

        public bool IsDeviceTwainBox(string model) => GetDeviceType(model) == "Box";

    }
}
