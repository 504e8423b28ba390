/*
 * Holds one network device's address, model name, host name, serial number and whether it supports
 * Wi-Fi.
 */
namespace Columbus.Models
{
    public class NetworkDeviceInfo
    {
        public string IPAddress { get; set; }
        public string ModelName { get; set; }
        public string HostName { get; set; }
        public string SerialNumber { get; set; }
        public bool IsWifiSupported { get; set; }
    }
}
