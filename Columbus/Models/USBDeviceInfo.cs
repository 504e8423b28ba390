/*
 * Holds a USB device's identifier and location as strings.
 */
namespace Columbus.Models
{
    public class USBDeviceInfo
    {
        public string DeviceID { get; set; }
        public string Location { get; set; }
    }
}
