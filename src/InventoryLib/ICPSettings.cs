#if __ANDROID__
using Android.App;
using Android.OS;
#endif

namespace InventoryLib
{
    /// <summary>
    /// Contract for the app's stored preferences; DeviceName and DeviceId are read-only identity
    /// values with no setter.
    /// </summary>
    public interface ICPSettings
    {
        string AppName { get; set; }
        string ServerAddress { get; set; }
        string DatabaseName { get; set; }
        string Username { get; set; }
        bool WifiOnly { get; set; }
        bool AutoUpload { get; set; }
        string FilterPlant { get; set; }
        string DeviceName { get; }
        string DeviceId { get; }
    }


   
}
