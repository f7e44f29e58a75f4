// The host's part of starting the app here: App is created and started on the platform stand-in,
// and the texts of its main page are printed. Given the server settings
// (address port database user password), it first keeps them as the settings page does and
// presses Download on the main page.
using System;
using System.Linq;
using Xamarin.Forms;
using GalleDor;
using GalleDor.Host;

App app = HostPlatform.StartApp();
Page main = ((NavigationPage)app.MainPage).CurrentPage;
if (args.Length == 5)
{
    HostPlatform.Run(() =>
    {
        var settings = new SettingsPageViewModel
        {
            ServerAddress = args[0],
            ServerPort = int.Parse(args[1]),
            DatabaseName = args[2],
            Username = args[3],
            Password = args[4]
        };
        settings.CheckForChanges();
        main.Descendants().OfType<Button>().First(b => b.Text == "Download").SendClicked();
    });
}
Console.WriteLine(main.GetType().Name);
foreach (string text in HostPlatform.Texts(main))
{
    Console.WriteLine(text);
}
