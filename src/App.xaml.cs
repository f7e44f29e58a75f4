/*
 * Bootstraps the app: builds the global settings and server service, scales shared font and
 * row-height resources on wide displays, points the inventory repository at the personal folder,
 * then opens the source list page inside a navigation stack. The lifecycle hooks pass sleep and
 * wake on to the shared server, and hide the keyboard on sleep.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;
using GalleDor.InventoryLib;

namespace GalleDor
{
    public partial class App : Application
    {
        public static CpNetApi.CPConnection Connection;

        public static string MacAddr { get; set; }
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }


        public object Globals { get; private set; }

        public App()
        {
            InitializeComponent();

            // This must run after InitializeComponent, which loads the resources it rescales. It
            // must also run before AppName is set, because it replaces CPGlobals.Settings with a
            // new instance.
            InitializeGlobals();
            CPGlobals.Settings.AppName = "INVT";

            MainPage = new NavigationPage(new B1_SourceListPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            CPGlobals.CPServer.OnAppSleep();
        }

        protected override void OnResume()
        {
            CPGlobals.CPServer.OnAppWake();
        }

        void InitializeGlobals()
        {
            CPGlobals.Settings = new CPSettings();

            CPGlobals.CPServer = CpNetApi.CpNetService.InitializeService(CPGlobals.Settings);

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double height = mainDisplayInfo.Width;
            double width = mainDisplayInfo.Height;
            // After this swap, width holds the shorter display side, so the check below gives the
            // same result in either orientation; a 1080 by 1920 display gives width 1080 and is
            // treated as Large.
            if (width > height)
            {
                var tp = height;
                height = width;
                width = tp;
            }


            if (width > 720)
            {
                // Each cast throws if the key is missing from the application resources or holds
                // another type.
                Application.Current.Resources["LgFontSize"] = (double)Application.Current.Resources["LgFontSize"] * 1.3;
                Application.Current.Resources["GiantFontSize"] = (double)Application.Current.Resources["GiantFontSize"] * 1.3;
                Application.Current.Resources["StdFontSize"] = (double)Application.Current.Resources["StdFontSize"] * 1.3;
                Application.Current.Resources["StdRowHeight"] = (double)Application.Current.Resources["StdRowHeight"] * 1.4;
                // LgRowHeight is stored as a short, so it is scaled as a number and converted
                // back, e.g. 40 becomes 52.
                Application.Current.Resources["LgRowHeight"] = Convert.ToInt16((short)Application.Current.Resources["LgRowHeight"] * 1.3);
                CPGlobals.DisplayType = "Large";
            }
            else
                CPGlobals.DisplayType = "Small";

            CPGlobals.Settings.DatabaseLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Both locations are set before InitializeRepository so the repository is initialized
            // against the personal folder.
            InventoryLib.Repository.DBLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            InventoryLib.Repository.InitializeRepository();
        }


    }

}
