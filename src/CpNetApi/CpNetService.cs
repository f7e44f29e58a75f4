using System.Collections.Generic;
using System.Threading.Tasks;
using GalleDor;

namespace CpNetApi
{
    /// <summary>
    /// The app's server service over one CPConnection: it logs in with the settings on first use,
    /// and again after Reset, and keeps the text of the last failure in LastError.
    /// </summary>
    public class CpNetService
    {
        private readonly CPSettings _settings;
        private readonly CPConnection _connection = new CPConnection();
        private bool _initialized = false;
        private bool _intransaction = false;
        private bool _connected = false;
        private string _lasterror = "";

        public string LastError { get { return _lasterror; } }

        private CpNetService(CPSettings settings)
        {
            _settings = settings;
        }

        public static CpNetService InitializeService(CPSettings settings)
        {
            return new CpNetService(settings);
        }

        /// <summary>0 when the server answers, otherwise an ErrorCodes value with LastError set.</summary>
        public int CanConnect()
        {
            lock (_connection)
            {
                if (!_initialized)
                {
                    _connection.Initialize(_settings.ServerAddress, _settings.ServerPort, _settings.DatabaseName,
                        _settings.Username, _settings.Password);
                    _initialized = true;
                }
                string error = "";
                int result = _connection.TestConnection(ref error);
                _lasterror = error;
                if (result != (int)ErrorCodes.Success)
                {
                    // A dead or refused connection is dropped, so the next call connects again.
                    Disconnect();
                }
                else
                {
                    SetConnected(true);
                }
                return result;
            }
        }

        private void Disconnect()
        {
            _connection.Disconnect();
            _intransaction = false;
            SetConnected(false);
        }

        private void SetConnected(bool connected)
        {
            if (_connected != connected)
            {
                _connected = connected;
                new ConnectionMessage().SendConnectMessage(connected);
            }
        }

        public CP_RESULT Query(string sql)
        {
            lock (_connection)
            {
                if (CanConnect() != (int)ErrorCodes.Success)
                    return null;
                CP_RESULT result = _connection.Query(sql);
                _lasterror = _connection.ErrorMessage ?? "";
                return result;
            }
        }

        public ReportResult RunReport(string module, string script, string parameters, Dictionary<string, string> parms)
        {
            lock (_connection)
            {
                if (CanConnect() != (int)ErrorCodes.Success)
                    return null;
                ReportResult result = _connection.RunReport(module, script, parameters, parms);
                _lasterror = _connection.ErrorMessage ?? "";
                return result;
            }
        }

        /// <summary>Runs an INSERT, UPDATE or DELETE: the row count, or -1 with LastError set.</summary>
        public int Sql(string statement)
        {
            lock (_connection)
            {
                if (CanConnect() != (int)ErrorCodes.Success)
                    return -1;
                int rows = _connection.Sql(statement);
                _lasterror = _connection.ErrorMessage ?? "";
                return _lasterror.Length > 0 ? -1 : rows;
            }
        }

        /// <summary>Opens a server transaction named for the log, so a batch of statements is
        /// kept together; false with LastError set when the server cannot be reached.</summary>
        public bool StartTransaction(string name)
        {
            lock (_connection)
            {
                cputilities.Log("StartTransaction: " + name);
                StopTransaction();
                _intransaction = Sql("BEGIN") >= 0;
                return _intransaction;
            }
        }

        /// <summary>Commits what StartTransaction opened; nothing when none is open.</summary>
        public void StopTransaction()
        {
            lock (_connection)
            {
                if (_intransaction)
                {
                    _intransaction = false;
                    Sql("COMMIT");
                }
            }
        }

        /// <summary>Drops the connection and the login, so the next call uses the settings as they
        /// are then.</summary>
        public void Reset()
        {
            lock (_connection)
            {
                Disconnect();
                _connection.Reset();
                _initialized = false;
            }
        }

        public void OnAppSleep()
        {
            lock (_connection)
            {
                Disconnect();
            }
        }

        public void OnAppWake()
        {
            Task.Run(() => CanConnect());
        }
    }
}
