// Stand-in for the NuGet package Xam.Plugin.DeviceInfo, which is not served here: only
// CrossDeviceInfo.Current.Id, which the app calls. The id is this machine's own (/etc/machine-id).
using System.IO;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfo Current { get; } = new DeviceInfo();
    }

    public class DeviceInfo
    {
        public string Id
        {
            get { return File.ReadAllText("/etc/machine-id").Trim(); }
        }
    }
}
