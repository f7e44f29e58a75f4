/*
 * Wraps the Settings plugin's key-value store in typed properties. Each property reads and writes
 * under its own name as the key and returns a default when nothing is stored. Nothing is cached:
 * every get and set goes to CrossSettings.Current, so two instances see the same values.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GalleDor
{
    /// <summary>
    /// The app's stored settings, kept through the Settings plugin so they survive a restart.
    /// </summary>
    public class CPSettings
    {
        private static ISettings AppSettings => CrossSettings.Current;

        public string AppName
        {
            // The key comes from nameof, so renaming a property changes its key, and the value
            // stored under the old name is no longer found.
            get => AppSettings.GetValueOrDefault(nameof(AppName), "");
            set => AppSettings.AddOrUpdateValue(nameof(AppName), value);
        }

        public string ServerAddress
        {
            get => AppSettings.GetValueOrDefault(nameof(ServerAddress), "");
            set => AppSettings.AddOrUpdateValue(nameof(ServerAddress), value);
        }

        public int ServerPort
        {
            // 0 is returned until a port has been stored.
            get => AppSettings.GetValueOrDefault(nameof(ServerPort), 0);
            set => AppSettings.AddOrUpdateValue(nameof(ServerPort), value);
        }

        public string DatabaseName
        {
            get => AppSettings.GetValueOrDefault(nameof(DatabaseName), "");
            set => AppSettings.AddOrUpdateValue(nameof(DatabaseName), value);
        }

        public string Username
        {
            get => AppSettings.GetValueOrDefault(nameof(Username), "");
            set => AppSettings.AddOrUpdateValue(nameof(Username), value);
        }

        public string Password
        {
            get => AppSettings.GetValueOrDefault(nameof(Password), "");
            set => AppSettings.AddOrUpdateValue(nameof(Password), value);
        }

        /// <summary>Folder of the local database files.</summary>
        public string DatabaseLocation
        {
            get => AppSettings.GetValueOrDefault(nameof(DatabaseLocation), "");
            set => AppSettings.AddOrUpdateValue(nameof(DatabaseLocation), value);
        }

        /// <summary>Number for the next trackid made on this device.</summary>
        public int NextTrackid
        {
            // Starts at 1 on a device with nothing stored. The new inventory view model advances
            // it each time it builds a fresh record.
            get => AppSettings.GetValueOrDefault(nameof(NextTrackid), 1);
            set => AppSettings.AddOrUpdateValue(nameof(NextTrackid), value);
        }

        // Captions of the site's fields.
        public string Iseg01Label => AppSettings.GetValueOrDefault(nameof(Iseg01Label), "Locseg");
        /// <summary>
        /// These captions have no setter here, so each returns its default unless a value already
        /// exists under its key.
        /// </summary>
        public string PlantDateLabel => AppSettings.GetValueOrDefault(nameof(PlantDateLabel), "Plant Date");
        public string SellDateLabel => AppSettings.GetValueOrDefault(nameof(SellDateLabel), "Sell Date");
    }
}
