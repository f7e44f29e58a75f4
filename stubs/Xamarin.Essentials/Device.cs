// Stand-in for the device calls of Xamarin.Essentials that the app makes. The package's net10.0
// build throws on them, so the library references this assembly; the Android app uses the package.
using System.Reflection;

namespace Xamarin.Essentials
{
    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        // A handheld's screen in pixels.
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(720, 1280);
    }

    public static class AppInfo
    {
        public static string VersionString =>
            (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString() ?? "";
    }
}
