using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Net;

namespace GalleDor
{
    //This class is used as the Binding Context for the UI elements for the Settings Page User Interface
    //Note:  I have added a Settings plugin which simplifies accessing the app's property list settings file.
    //Plugin uses a limited set of types;  Guid, bool, double, float, int, long, and string

    public class SettingsPageViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region PropertyChanged plumbing
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Names passed here must match the property names exactly, or bound views won't refresh.
        /// The null check covers the time before any view has subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Private Data Members
        private string _serverAddress;
        private int _serverPort;
        private string _databaseName;
        private string _username;
        private string _password;
        private string _savedserveraddr;
        private int _savedserverport;
        private string _saveddatabasename;
        private string _savedusername;
        private string _savedpassword;
        private bool _serveraddrvalid;
        private bool _serverportvalid;
        private bool _databasenamevalid;
        private bool _usernamevalid;
        private bool _passwordvalid;
        /// <summary>
        /// Hex strings returned by the *Color getters: the first for invalid fields, the second for
        /// valid ones.
        /// </summary>
        private string _invalidcolor = "#E07976";
        private string _validcolor = "#82DF43";
        #endregion

        #region Public Properties
        public string ServerAddress
        {
            set
            {
                if (_serverAddress == value)
                    return;

                // The new value goes straight into the settings store. Cancel undoes this from the
                // saved copies.
                _serverAddress = value;


                //update the global  value in the settings file
                CPGlobals.Settings.ServerAddress = value;
                // The validity flag must be recomputed before the notifications below, so the
                // Color, Attr and AllValid getters read the new state.
                SetServerAddrValid();
                OnPropertyChanged("ServerAddress");
                OnPropertyChanged("ServerAddrColor");
                OnPropertyChanged("ServerAddrAttr");
                OnPropertyChanged("AllValid");
            }
            get { return _serverAddress; }
        }

        public string ServerAddrColor
        {
            get
            {
                if (_serveraddrvalid )
                    return _validcolor;
                else
                    return _invalidcolor;
            }
        }

        /// <summary>
        /// Invalid fields are shown bold and valid ones plain. The other *Attr getters follow the
        /// same rule.
        /// </summary>
        public Xamarin.Forms.FontAttributes ServerAddrAttr
        {
            get
            {
                Xamarin.Forms.FontAttributes attribute = new Xamarin.Forms.FontAttributes();
                
                if (_serveraddrvalid)
                    attribute = Xamarin.Forms.FontAttributes.None;
                else
                    attribute = Xamarin.Forms.FontAttributes.Bold;

                return attribute;
            }

        }

        public int ServerPort
        {
            set
            {
                if (_serverPort == value)
                    return;

                _serverPort = value;

                //update the global  value in the settings file
                CPGlobals.Settings.ServerPort = value;
                // Validity has to be updated before the Color, Attr and AllValid notifications
                // fire.
                SetServerPortValid();
                OnPropertyChanged("ServerPort");
                OnPropertyChanged("ServerPortColor");
                OnPropertyChanged("ServerPortAttr");
                OnPropertyChanged("AllValid");
            }
            get { return _serverPort; }
        }

        public string ServerPortColor
        {
            get
            {
                if (_serverportvalid)
                    return _validcolor;
                else
                    return _invalidcolor;
            }

        }

        public Xamarin.Forms.FontAttributes ServerPortAttr
        {
            get
            {
                Xamarin.Forms.FontAttributes attribute = new Xamarin.Forms.FontAttributes();

                if (_serverportvalid)
                    attribute = Xamarin.Forms.FontAttributes.None;
                else
                    attribute = Xamarin.Forms.FontAttributes.Bold;

                return attribute;
            }

        }

        public string DatabaseName
        {
            set
            {
                if (_databaseName == value)
                    return;

                _databaseName = value;

                //update the global  value in the settings file
                CPGlobals.Settings.DatabaseName = value;
                SetDatabaseNameValid();
                OnPropertyChanged("DatabaseName");
                OnPropertyChanged("DatabaseNameColor");
                OnPropertyChanged("DatabaseNameAttr");
                OnPropertyChanged("AllValid");
            }
            get { return _databaseName; }
        }
        public string DatabaseNameColor
        {
            get
            {
                if (_databasenamevalid)
                    return _validcolor;
                else
                    return _invalidcolor;
            }

        }

        public Xamarin.Forms.FontAttributes DatabaseNameAttr
        {
            get
            {
                Xamarin.Forms.FontAttributes attribute = new Xamarin.Forms.FontAttributes();

                if (_databasenamevalid)
                    attribute = Xamarin.Forms.FontAttributes.None;
                else
                    attribute = Xamarin.Forms.FontAttributes.Bold;

                return attribute;
            }

        }
        public string Username
        {
            set
            {
                if (_username == value)
                    return;

                _username = value;

                //update the global  value in the settings file
                CPGlobals.Settings.Username = value;

                // Force Login to be required
                CPGlobals.CPServer.Reset();

                SetUserNameValid();
                OnPropertyChanged("Username");
                OnPropertyChanged("UsernameColor");
                OnPropertyChanged("UsernameAttr");
                OnPropertyChanged("AllValid");
            }
            get { return _username; }
        }
        public string UsernameColor
        {
            get
            {
                if (_usernamevalid)
                    return _validcolor;
                else
                    return _invalidcolor;
            }

        }

        public Xamarin.Forms.FontAttributes UsernameAttr
        {
            get
            {
                Xamarin.Forms.FontAttributes attribute = new Xamarin.Forms.FontAttributes();

                if (_usernamevalid)
                    attribute = Xamarin.Forms.FontAttributes.None;
                else
                    attribute = Xamarin.Forms.FontAttributes.Bold;

                return attribute;
            }

        }
        public string Password
        {
            set
            {
                if (_password == value)
                    return;

                _password = value;

                //update the global value in the settings file
                CPGlobals.Settings.Password = value;

                // Force Login to be required
                CPGlobals.CPServer.Reset();

                SetPasswordValid();
                OnPropertyChanged("Password");
                OnPropertyChanged("PasswordColor");
                OnPropertyChanged("PasswordAttr");
                OnPropertyChanged("AllValid");
            }
            get { return _password; }
        }
        public string PasswordColor
        {
            get
            {
                if (_passwordvalid)
                    return _validcolor;
                else
                    return _invalidcolor;
            }

        }

        public Xamarin.Forms.FontAttributes PasswordAttr
        {
            get
            {
                Xamarin.Forms.FontAttributes attribute = new Xamarin.Forms.FontAttributes();

                if (_passwordvalid)
                    attribute = Xamarin.Forms.FontAttributes.None;
                else
                    attribute = Xamarin.Forms.FontAttributes.Bold;

                return attribute;
            }

        }

        /// <summary>
        /// True only when all five fields pass their checks, e.g. an empty password alone makes it
        /// false.
        /// </summary>
        public bool AllValid
        {
            get
            {
                if (_serveraddrvalid && _serverportvalid && _databasenamevalid && _usernamevalid && _passwordvalid)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// CanConnect is called on every read. A return of 0 means a connection is possible, and
        /// any other value gives false.
        /// </summary>
        public bool ConnectionAvailable //Is a valid connection available with this record?
        {
            get
            {
                //Will return TRUE if can connect else false
                if (CPGlobals.CPServer.CanConnect() == ConnectionError.Connected)
                    return true;
                else
                    return false;
            }
        }

        public string Version
        {
            get { return "Version: " + AppInfo.VersionString; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The saved copies are the baseline for CheckForChanges and Cancel. The validity flags are
        /// set here without raising notifications.
        /// </summary>
        public SettingsPageViewModel()
        {

            //get the ServerAddress setting
            _serverAddress = CPGlobals.Settings.ServerAddress;


            //get the ServerPort setting
            _serverPort = CPGlobals.Settings.ServerPort;

            //get the DatabaseName setting
            _databaseName = CPGlobals.Settings.DatabaseName;

            //get the Username setting
            _username = CPGlobals.Settings.Username;

            //get the Password setting
            _password = CPGlobals.Settings.Password;

            //store the initial data
            _savedserveraddr = _serverAddress;
            _savedserverport = _serverPort;
            _saveddatabasename = _databaseName;
            _savedusername = _username;
            _savedpassword = _password;

            //check whether the fields are valid
            SetServerAddrValid();
            SetServerPortValid();
            SetDatabaseNameValid();
            SetUserNameValid();
            SetPasswordValid();

        }

        #endregion


        #region Private Methods


        /// <summary>
        /// A null, empty or non-IPv4-looking address is invalid. Host names always fail.
        /// </summary>
        private void SetServerAddrValid()
        {

            //The server address must have a value
            if (String.IsNullOrEmpty(_serverAddress))
            {
                _serveraddrvalid = false;
            }

            //The server address will be a.b.c.d where a, b, c and d are ints between 0 and 255
            //Splitting on '.' must give 4 parts

            else if (_serverAddress.Split('.').Length != 4)
                _serveraddrvalid = false;

            else
            {
                //The server address must be a valid ip address
                IPAddress ipaddr = null;

                // IPAddress.TryParse also accepts shortened forms such as "10.1". The four-part
                // check above is what rejects those.
                if (IPAddress.TryParse(_serverAddress, out ipaddr))
                {
                    //valid
                    _serveraddrvalid = true;
                }
                else
                {
                    //not valid
                    _serveraddrvalid = false;
                }
            }

            return;
        }

        /// <summary>
        /// A port is valid only when it is at least 6000, e.g. 5999 is invalid and 6000 is valid.
        /// Negative values fail the same test.
        /// </summary>
        private void SetServerPortValid()
        {

            string portText = System.Convert.ToString(_serverPort);

            //The server port must have a value
            if (String.IsNullOrEmpty(portText))
            {
                _serverportvalid = false;
            }

            //The server port must have at least 4 digits
            else if (portText.Length < 4)
            {
                _serverportvalid = false;
            }
            //The server port must be greater than 5999
            else if (_serverPort < 6000)
            {
                _serverportvalid = false;
            }
            else
            {
                _serverportvalid = true;
            }

            return;
        }


        private void SetDatabaseNameValid()
        {

            //The database name must have a value
            if (String.IsNullOrEmpty(_databaseName))
            {
                _databasenamevalid = false;
                return;
            }

            _databasenamevalid = true;

            return;
        }


        private void SetUserNameValid()
        {

            //The username must have a value
            if (String.IsNullOrEmpty(_username))
            {
                _usernamevalid = false;
                return;
            }

            _usernamevalid = true;

            return;
        }


        private void SetPasswordValid()
        {

            //The password must have a value
            if (String.IsNullOrEmpty(_password))
            {
                _passwordvalid = false;
                return;
            }

            _passwordvalid = true;

            return;
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Compares the current fields against the values loaded at construction. Credential-only
        /// edits keep the local tables.
        /// </summary>
        public void CheckForChanges()

        {

            //If the ServerAddress, ServerPort or Database elements have changed, 
            //reset the server connection and clear the Repositories


            if (_serverAddress != _savedserveraddr || _serverPort != _savedserverport ||
                _databaseName != _saveddatabasename)
            {
                //reset the CPServer

                CPGlobals.CPServer.Reset();

                //Clean out the local tables

                InventoryLib.Repository.TransactionDB.Clear();
                // Every local table is cleared, so data from the old server never mixes with the
                // new one.
                InventoryLib.Repository.Prdtl2DB.Clear();
                InventoryLib.Repository.LocationDB.Clear();
                InventoryLib.Repository.LocsegDB.Clear();
                InventoryLib.Repository.PlantDB.Clear();
                InventoryLib.Repository.ProductionTypeDB.Clear();
                InventoryLib.Repository.ProductDB.Clear();
                InventoryLib.Repository.ReasonDB.Clear();

                // The credential check is skipped here because Reset has already run.
                return;
            }

            //if the user name or password change, there is no need to clear the tables but
            //there is a need to force the login dialog
            if (_username != _savedusername || _password != _savedpassword)
                CPGlobals.CPServer.Reset();

            return;
        }

        #endregion

        /// <summary>
        /// Only the settings store is restored. This view model's fields keep the edited values, no
        /// notifications are raised, and any CPServer.Reset already done stays done.
        /// </summary>
        public void Cancel()
        {
            //restore the settings

            CPGlobals.Settings.ServerAddress = _savedserveraddr;
            CPGlobals.Settings.ServerPort = _savedserverport;
            CPGlobals.Settings.DatabaseName = _saveddatabasename;
            CPGlobals.Settings.Username = _savedusername;
            CPGlobals.Settings.Password = _savedpassword;

            return;
        }
    }
}
