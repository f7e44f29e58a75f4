/*
 * Starts the Android host for the shared Forms application: it sets the layouts before the base
 * activity is created and initialises Forms and the dialog library before loading App. It then
 * adjusts the keyboard mode and status bar, and stores the screen size on App in
 * density-independent units.
 */
using System.Reflection;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Graphics;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace GalleDor.Droid
{
    [Activity(Label = "GalleDor", Icon = "@mipmap/InventIconSquare", RoundIcon = "@mipmap/InventIconCircle", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Both layouts are assigned before base.OnCreate so that the base activity can use
            // them while it is being created.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            Xamarin.Forms.Forms.Init(this, bundle);

            Acr.UserDialogs.UserDialogs.Init(this);

            LoadApplication(new App());

            // Resize shrinks the window when the soft keyboard opens, which keeps focused entries
            // visible.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().
              UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // Lollipop (API level 21) introduced Window.SetStatusBarColor.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;

                //	Sets the private status bar height field to zero so the page starts at the top of the screen.
                FieldInfo field = typeof(global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity).GetField("_statusBarHeight", BindingFlags.NonPublic | BindingFlags.Instance);
                // The field is found by name, so if it is absent the status bar colour is also
                // left unchanged.
                if (field != null)
                {
                    field.SetValue(this, 0);
                    Window.SetStatusBarColor(new Color(0, 0, 0, 255));
                }
            }

            // Pixels divided by density give density-independent units; for example, 1920 px at
            // density 3.0 stores 640.
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
        }
    }
}
