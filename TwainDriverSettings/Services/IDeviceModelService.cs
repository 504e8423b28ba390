/*
 * Answers queries keyed by model name: the model list, one model, whether it is supported, whether
 * it is TWAIN USB, network or box, and its type.
 */
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Services
{
    public interface IDeviceModelService
    {
        List<ScannerModelModel> GetDeviceModels();

        ScannerModelModel GetDeviceModel(string model);

        bool IsDeviceSupported(string model);

        bool IsDeviceTwainUsb(string model);

        bool IsDeviceTwainNetwork(string model);

        bool IsDeviceTwainBox(string model);

        string GetDeviceType(string model);
    }
}
