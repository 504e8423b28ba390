/*
 * Holds a discovered device's identifier, name, location and serial number as strings.
 */
namespace Columbus.Models
{
    public class Device
    {
        public string DeviceID { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string SerialNumber { get; set; }
    }
}
