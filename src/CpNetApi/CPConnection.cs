/*
 * Connects to a remote server over TCP and exchanges length-prefixed request and reply packets for
 * queries, reports, processes and server information. Initialize stores the login settings and a
 * hashed password without connecting. ReConnect then opens the socket, reads the server info and
 * logs in. Every request builds a Packet, writes it with Send, reads one reply with Receive, which
 * handles the header, partial reads and decompression, and hands the bytes to a PacketParser. The
 * socket, stream, ErrorMessage and version fields are shared by all calls on one instance, so
 * calls on it must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace CpNetApi
{
    public class CPConnection
    {
        /// <summary>
        /// Set from the third int of the login reply in ReConnect, and stays 0 until a login
        /// succeeds.
        /// </summary>
        public int DatabaseType = 0;

        public string Host;

        public string Username;

        public string Database;

        public string Program;

        public int Port;

        /// <summary>
        /// Sent as the last byte of the login packet. Initialize resets it to 0 before each new set
        /// of settings.
        /// </summary>
        public byte Compression;

        public bool Secure;

        /// <summary>
        /// Null before the first connect and after Disconnect. TestConnection and the report and
        /// process calls take a null client or stream to mean they must connect first, and Send
        /// refuses with Data_Not_Sent.
        /// </summary>
        private TcpClient tcpClient;

        /// <summary>
        /// Obtained from tcpClient only after the connect wait succeeds. Send and Receive do all
        /// their I/O through this stream.
        /// </summary>
        private NetworkStream NStream;

        /// <summary>
        /// In milliseconds. It bounds the wait in BeginConnect and is the socket receive timeout
        /// while the login handshake runs.
        /// </summary>
        private const int _shortTimeout = 5000;

        private const int _longTimeout = 10000;

        /// <summary>
        /// True only when the client and the stream both exist, the socket reports connected and
        /// the stream is writable. A peer that closed quietly can still read as connected until an
        /// I/O call fails.
        /// </summary>
        public bool Connected
        {
            get
            {
                bool result = false;
                if (tcpClient != null && NStream != null)
                {
                    if (tcpClient.Connected && NStream.CanWrite)
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Needs a host, a nonzero port, a database, a user name and a non-empty hash array.
        /// Clearing Host, as Reset does, is enough to make this false.
        /// </summary>
        public bool Initialized
        {
            get
            {
                if (string.IsNullOrEmpty(Host) || Port == 0 || string.IsNullOrEmpty(Database)
                    || string.IsNullOrEmpty(Username) || HashedPassword.Length == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Set to 32 by Initialize and later replaced by the first byte of the server info reply.
        /// </summary>
        public int ProtocolVersion;

        /// <summary>
        /// Doubles as a cache flag: GetServerInfo skips the round trip once it is above zero. The
        /// login reply in ReConnect overwrites it with a full int.
        /// </summary>
        public int ServerVersion;

        public bool SSLRequired;

        private int _receiveTimeout = 5000;

        /// <summary>
        /// The second int of the login reply.
        /// </summary>
        private int ConnectionId { get; set; }

        /// <summary>
        /// Holds the 16-byte MD5 digest built by Initialize and is sent raw in the login packet.
        /// </summary>
        private byte[] HashedPassword = new byte[16];

        /// <summary>
        /// Holds the last failure text. Receive clears it at its start, so it describes only the
        /// most recent exchange.
        /// </summary>
        public string ErrorMessage;

        public CPConnection()
        {
            
        }

        /// <summary>
        /// Closes the socket but keeps the settings, so a later report or process call can
        /// reconnect.
        /// </summary>
        public void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Disconnects first so the socket is not left open once the settings are gone.
        /// </summary>
        public void Reset()
        {
            Disconnect();
            Host = null;
            Port = 0;
            Database = null;
            Username = null;
            HashedPassword[0] = 0;
        }

        /// <summary>
        /// Returns an ErrorCodes value and fills error_msg on failure. It connects on demand, then
        /// round-trips a SendNop packet, so success means the server answered, not just that the
        /// socket is open.
        /// </summary>
        public int TestConnection(ref string error_msg)
        {
            if (tcpClient == null || NStream == null)
            {
                if (!Initialized)
                {
                    error_msg = "ERROR: Please configure settings. They are required to download data.";
                    return (int)ErrorCodes.Invalid_Login;
                }
                // ReConnect reports failure through a non-empty error_msg, which the next check
                // relies on.
                this.ReConnect(ref error_msg);

                if (error_msg.Length > 0)
                {
                    error_msg = "ERROR: Unable to connect to server: " + error_msg;
                    return (int)ErrorCodes.Invalid_Host;
                }
            }

            Packet packet = new Packet();

            List<byte> buffer = packet.MakePacket((int)PacketId.SendNop, false);

            int result = this.Send(buffer);

            if (result != (int)ErrorCodes.Success)
            {
                error_msg = "Send data failed.";
                return result;
            }

            List<byte> buffer_list = new List<byte>();

            result = this.Receive(buffer_list);

            // The parser is built before the status check so that the server's error text can be
            // read from the reply.
            PacketParser parser = new PacketParser(buffer_list);

            if (result != (int)ErrorCodes.Success)
            {
                error_msg = parser.ParseError();
            }

            return result;
        }

        /// <summary>
        /// Fills ProtocolVersion, ServerVersion and SSLRequired from a GetServerVersion reply. It
        /// returns Success at once if ServerVersion is already known, and it assumes the stream is
        /// open.
        /// </summary>
        public int GetServerInfo(ref string error_msg)
        {
            GalleDor.CPGlobals.ServerCallCount++;

            if (ServerVersion > 0)
            {
                return (int)ErrorCodes.Success;
            }

            Packet packet = new Packet();

            List<byte> buffer = packet.MakePacket((int)PacketId.GetServerVersion, false);

            int result = this.Send(buffer);

            if (result != (int)ErrorCodes.Success)
            {
                ErrorMessage = "GetServerInfo: Send data failed: " + Convert.ToString(result);
                error_msg = ErrorMessage;
                return result;
            }

            List<byte> buffer_list = new List<byte>();

            result = this.Receive(buffer_list);

            // For these two codes Receive has already put its own text in ErrorMessage, so that
            // text is passed on instead of parsing a reply that may be empty.
            if (result == (int)ErrorCodes.Invalid_Host || result == (int)ErrorCodes.Invalid_Buffer)
            {
                error_msg = ErrorMessage;
            }
            else
            {
                PacketParser parser = new PacketParser(buffer_list);

                if (result != (int)ErrorCodes.Success)
                {
                    ErrorMessage = "GetServerInfo: Receive data failed: " + parser.ParseError();
                    error_msg = ErrorMessage;
                }
                else
                {
                    try
                    {
                        // The fields are read in wire order: one char, then a short, then a bool.
                        // A short reply makes the parser throw, which the catch turns into
                        // Invalid_Buffer.
                        ProtocolVersion = Convert.ToInt16(parser.get_char());

                        ServerVersion = parser.get_short();

                        SSLRequired = parser.get_bool();
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = "GetServerInfo: Invalid info returned. Exception thrown parsing response from server: " + ex.Message;
                        result = (int)ErrorCodes.Invalid_Buffer;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sends a formatted statement and parses the reply into a CP_RESULT. Errors are reported
        /// through result.ErrorMessage rather than a return code.
        /// </summary>
        public CP_RESULT Query(string query, params object[] list)
        {
            GalleDor.CPGlobals.ServerCallCount++;

            CP_RESULT result = new CP_RESULT("");

            // Placeholders are filled only when arguments are given, so a query with literal
            // braces and no arguments is not run through string.Format. For example, "id = {0}"
            // with 5 becomes "id = '5'".
            string queryString = list.Length == 0 ? query : string.Format(query, Array.ConvertAll(list, SqlLiteral));

            Packet packet = new Packet();

            packet.add_string(queryString);

            List<byte> buffer = packet.MakePacket((int)PacketId.Query, false);

            int status = this.Send(buffer);

            if (status != (int)ErrorCodes.Success)
            {
                ErrorMessage = "Send data failed.";

                result.ErrorMessage = ErrorMessage;
                return result;
            }

            List<byte> buffer_list = new List<byte>();

            status = this.Receive(buffer_list);

            PacketParser parser = new PacketParser(buffer_list);

            if (status != (int)ErrorCodes.Success)
            {
                ErrorMessage = parser.ParseError();

                result.ErrorMessage = ErrorMessage;

                return result;
            }

            // ParseQuery returns an error text, empty on success, which is kept in ErrorMessage as
            // well as in the result.
            ErrorMessage = result.ParseQuery(parser);

            return result;
        }

        /// <summary>
        /// Returns the affected row count on success. If the send or receive fails, it returns the
        /// ErrorCodes value instead.
        /// </summary>
        public int Sql(string query, params object[] list)
        {
            GalleDor.CPGlobals.ServerCallCount++;

            int sql_rows = 0;

            string queryString = list.Length == 0 ? query : string.Format(query, Array.ConvertAll(list, SqlLiteral));

            Packet packet = new Packet();

            packet.add_string(queryString);

            List<byte> buffer = packet.MakePacket((int)PacketId.Query, false);

            int result = this.Send(buffer);

            if (result != (int)ErrorCodes.Success)
            {
                ErrorMessage = "Send data failed.";
                return (result);
            }

            List<byte> buffer_list = new List<byte>();

            result = this.Receive(buffer_list);

            PacketParser parser = new PacketParser(buffer_list);

            if (result != (int)ErrorCodes.Success)
            {
                ErrorMessage = parser.ParseError();
                return (result);
            }


            // When the first char is not a command result, no count is read and the method returns
            // 0.
            if (Convert.ToInt16(parser.get_char()) == (int)CP_TYPES.cpCOMMAND_RESULT)
            {
                int type = Convert.ToInt16(parser.get_char());
                // The count sits in a different place for each statement type. For a select, a
                // short comes before the int count. For an insert, the count comes first and is
                // followed by an int that is skipped. Any other type has the count alone.
                if (type == (int)QueryType.QUERY_SELECT)
                {
                    parser.get_short();
                    sql_rows = parser.get_int();
                }
                else if(type == (int)QueryType.QUERY_INSERT)
                {
                    sql_rows = parser.get_int();
                    parser.get_int();
                }
                else
                {
                    sql_rows = parser.get_int();
                }
            }
            return (sql_rows);
        }

        /// <summary>
        /// Returns the report text, or a message starting with "ERROR:" on failure, so callers must
        /// tell the two apart by that prefix.
        /// </summary>
        public string RunShortReport(string module, string script, string parameters, Dictionary<string, string> parms)
        {
            GalleDor.CPGlobals.ServerCallCount++;

            string error_msg = "";

            if (tcpClient == null || NStream == null)
            {
                if (!Initialized)
                {
                    return ("ERROR: Please configure settings. They are required to download data.");
                }

                ReConnect(ref error_msg);

                if (error_msg.Length > 0)
                {
                    return ("ERROR: Unable to connect to server: " + error_msg);
                }
            }

            Packet packet = new Packet();

            packet.add_string(Database);
            packet.add_string(module);
            packet.add_string(script);
            packet.add_string(parameters);
            packet.add_int(1); //Report format.
            // Convert.ToInt16 throws OverflowException for more than 32767 parameters, and a null
            // dictionary throws before this point is reached.
            packet.add_short(Convert.ToInt16(parms.Count));
            packet.add_short(0);

            // Each pair is written as a key string followed by a value string, matching the count
            // written above.
            foreach (KeyValuePair<string, string> entry in parms)
            {
                packet.add_string(entry.Key);
                packet.add_string(entry.Value);
            }

            List<byte> buffer = packet.MakePacket((int)PacketId.RunReport, false);

            int status = this.Send(buffer);

            if (status != (int)ErrorCodes.Success)
            {
                return ("ERROR: Send data failed.");
            }

            List<byte> buffer_list = new List<byte>();

            status = this.Receive(buffer_list);

            PacketParser parser = new PacketParser(buffer_list);

            if (status != (int)ErrorCodes.Success)
            {
                return "ERROR: " + parser.ParseError();
            }

            return parser.get_string();
        }

        /// <summary>
        /// Builds the same RunReport request as RunShortReport but parses the whole reply into a
        /// ReportResult. All failures are returned in report.ErrorMessage.
        /// </summary>
        public ReportResult RunReport(string module, string script, string parameters, Dictionary<string, string> parms)
        {
            GalleDor.CPGlobals.ServerCallCount++;

            ReportResult report = new ReportResult("");

            if (tcpClient == null || NStream == null)
            {
                if (!Initialized)
                {
                    report.ErrorMessage = "RunReport: Please configure settings. They are required to download data.";
                    return (report);
                }

                string error_string = "";
                ReConnect(ref error_string);

                if (error_string.Length > 0)
                {
                    report.ErrorMessage = "RunReport: Unable to connect to server: " + error_string;
                    return (report);
                }
            }

            Packet packet = new Packet();

            packet.add_string(Database);
            packet.add_string(module);
            packet.add_string(script);
            packet.add_string(parameters);
            packet.add_int(1); //Report format.
            packet.add_short(Convert.ToInt16(parms.Count));
            packet.add_short(0);

            foreach (KeyValuePair<string, string> entry in parms)
            {
                packet.add_string(entry.Key);
                packet.add_string(entry.Value);
            }

            List<byte> buffer = packet.MakePacket((int)PacketId.RunReport, false);

            int status = this.Send(buffer);

            if (status != (int)ErrorCodes.Success)
            {
                report.ErrorMessage = "RunReport: Send data failed.";
                return (report);
            }

            List<byte> buffer_list = new List<byte>();

            status = this.Receive(buffer_list);

            PacketParser parser = new PacketParser(buffer_list);

            if (status != (int)ErrorCodes.Success)
            {
                // When Receive returns Invalid_Host without setting ErrorMessage, the full reply
                // arrived but its status byte had the secured flag set. In that case the payload
                // is parsed as the server's error.
                if (ErrorMessage.Length == 0)
                {
                    if (status == (int)ErrorCodes.Invalid_Host)
                    {
                        report.ErrorMessage = parser.ParseError();
                    }
                    else
                    {
                        report.ErrorMessage = "Error receiving data: " + Convert.ToString(status);
                    }

                }
                else
                {
                    report.ErrorMessage = ErrorMessage;
                }
                return (report);
            }

            // ParseReport returns an empty string when the reply was read without problems.
            string err_msg = report.ParseReport(parser);

            if(err_msg.Length > 0)
            {
                report.ErrorMessage = err_msg;
                return(report);
            }

            return report;
        }

        /// <summary>
        /// Runs a command line on the server and returns its outcome in a ProcessResult. It
        /// connects first when needed, and its error handling matches RunReport.
        /// </summary>
        public ProcessResult RunProcess(string cmdline)
        {
            GalleDor.CPGlobals.ServerCallCount++;

            ProcessResult process = new ProcessResult("");

            if (tcpClient == null || NStream == null)
            {
                if (!Initialized)
                {
                    process.ErrorMessage = "RunProcess: Please configure settings. They are required to download data.";
                    return (process);
                }

                string error_string = "";
                ReConnect(ref error_string);

                if (error_string.Length > 0)
                {
                    process.ErrorMessage = "RunProcess: Unable to connect to server: " + error_string;
                    return (process);
                }
            }

            Packet packet = new Packet();
            packet.add_string(cmdline);
            packet.add_short(0);  // Flags, always set to zero at this time.

            List<byte> buffer = packet.MakePacket((int)PacketId.RunProcess, false);

            int status = this.Send(buffer);

            if (status != (int)ErrorCodes.Success)
            {
                process.ErrorMessage = "RunProcess: Send data failed.";
                return (process);
            }

            List<byte> buffer_list = new List<byte>();

            status = this.Receive(buffer_list);

            PacketParser parser = new PacketParser(buffer_list);

            if (status != (int)ErrorCodes.Success)
            {
                if(ErrorMessage.Length == 0)
                {
                    if (status == (int)ErrorCodes.Invalid_Host)
                    {
                        process.ErrorMessage = parser.ParseError();
                    }
                    else
                    {
                        process.ErrorMessage = "RunProcess: Error receiving data: " + Convert.ToString(status);
                    }

                }
                else
                {
                    process.ErrorMessage = ErrorMessage;
                }
                return (process);
            }

            process.GetProcessResult(parser);

            return process;
        }

        /// <summary>
        /// Returns the server's string for the key, or an error message starting with the method
        /// name on failure. It does not connect first, so without an open stream Send fails at
        /// once.
        /// </summary>
        public string GetSeqFileKey(string key)
        {
            GalleDor.CPGlobals.ServerCallCount++;

            Packet packet = new Packet();
            packet.add_string(key);
            byte[] flag_buffer = new byte[1];
            // Convert.ToByte(true) is 1, so the request ends with a single flag byte of 1.
            flag_buffer[0] = Convert.ToByte(true);
            packet.add_bytes(flag_buffer);

            List<byte> buffer = packet.MakePacket((int)PacketId.GetFileSeqInfo, false);

            int status = this.Send(buffer);

            if (status != (int)ErrorCodes.Success)
            {
                ErrorMessage = "GetSeqFileKey: Send data failed.";
                return ErrorMessage;
            }

            List<byte> buffer_list = new List<byte>();

            status = this.Receive(buffer_list);

            PacketParser parser = new PacketParser(buffer_list);

            if (status != (int)ErrorCodes.Success)
            {
                ErrorMessage = "GetSeqFileKey: " + parser.ParseError();
                return ErrorMessage;
            }

            return parser.get_string();
        }

        /// <summary>
        /// Only stores settings and resets the negotiated state. No network I/O happens until
        /// ReConnect. Clearing ServerVersion makes the next GetServerInfo ask the server again.
        /// </summary>
        public int Initialize(string host, int port, string database, string username, string password)
        {
            Host = host;
            Port = port;
            Database = database;
            Program = "Mobile";
            Username = username;

            // The salt is appended before hashing, so the server must compare against the same
            // salted digest.
            string pass_str = password + "<PASSWORD_SALT_PLACEHOLDER>";

            HashedPassword = GenerateMD5(pass_str);
            
            // Setting this to null makes the next report or process call connect again.
            this.tcpClient = null;

            this.ProtocolVersion = 32; //Initial value at startup, will be updated after the connect occurs.

            this.ServerVersion = 0;

            this.SSLRequired = false;

            this.Compression = 0;

            return (int)ErrorCodes.Success;
        }

        // A format argument goes into the statement as a quoted literal, never as SQL text.
        private static object SqlLiteral(object value)
        {
            // Values are converted with the invariant culture, so 2.5 becomes '2.5' on any device.
            // Null becomes the bare keyword NULL, without quotes.
            return value == null ? "NULL" : "'" + GalleDor.InventoryLib.Ivtrxd.SqlEscape(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)) + "'";
        }

        /// <summary>
        /// ASCII encoding turns each non-ASCII character into '?' before hashing, so such passwords
        /// hash as if those characters were question marks. The result is always 16 bytes.
        /// </summary>
        public byte[] GenerateMD5(string str)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            //compute hash from the bytes of text  
            byte[] encodedPass = System.Text.Encoding.ASCII.GetBytes(str);
            encodedPass = md5.ComputeHash(encodedPass);
            return (encodedPass);
        }

        private void EndConnect(IAsyncResult ar)
        {
            
        }

        /// <summary>
        /// Returns an ErrorCodes value and sets error_msg on most failures. Callers test error_msg,
        /// not the code. The early No_Host return leaves error_msg unchanged, but callers reach
        /// this method only after Initialized has confirmed Host.
        /// </summary>
        public int ReConnect(ref string error_msg)
        {
            GalleDor.CPGlobals.ConnectCount++;

            if (Host == null || Host.Length == 0)
            {
                return (int)ErrorCodes.No_Host;
            }

            // Any previous socket is closed before it is replaced, so a reconnect does not leave
            // the old connection open.
            if(this.tcpClient != null)
            {
                tcpClient.Close();
            }
            this.tcpClient = new TcpClient();

            State state = new State() { Client = this.tcpClient, Success = true };

            bool success = false;

            try
            {
                // The callback does nothing. The connect is bounded by waiting on the handle for
                // up to 5000 ms, and the result is then checked through tcpClient.Connected.
                success = tcpClient.BeginConnect(Host, Port, new AsyncCallback(EndConnect), state).AsyncWaitHandle.WaitOne(_shortTimeout, false);
            }
            catch (Exception ex)
            {
                error_msg = "ReConnect: Exception thrown by BeginConnect. Unable to connect to sever: " + ex.Message;
                return (int)ErrorCodes.Invalid_Buffer;
            }

            if (!success || !tcpClient.Connected)
            {
                error_msg = "ReConnect: BeginConnect failed. Unable to connect to server.";
                return (int)ErrorCodes.Connect_Failed;
            }

            try
            {
                NStream = tcpClient.GetStream();

                if (!this.NStream.CanWrite)
                {
                    NStream.Dispose();
                    NStream = null;
                    tcpClient.Close();
                    tcpClient = null;
                    error_msg = "ReConnect: Connect failed: Unable to setup NetworkStream.";
                    return (int)ErrorCodes.Data_Not_Sent;
                }
            }
            catch(Exception ex)
            {
                error_msg = "ReConnect: Exception thrown by tcpClient.GetStream(). Unable to connect to sever: " + ex.Message;
                return (int)ErrorCodes.Invalid_Buffer;
            }

            // A 5000 ms read limit keeps the handshake from hanging if the server never answers.
            tcpClient.ReceiveTimeout = _shortTimeout;

            // The login's reply decides whether the connection succeeded.
            string info_msg = "";
            // The return value is ignored. On a first connect this fills ProtocolVersion and
            // SSLRequired. On later reconnects ServerVersion is already set from the login, so the
            // call returns without any I/O.
            this.GetServerInfo(ref info_msg);

            Packet packet = new Packet();

            // Login layout in order: user name, 16 hash bytes, the string "0", database, program,
            // a login-kind byte, and a compression byte.
            packet.add_string(Username);
            packet.add_bytes(this.HashedPassword);

            packet.add_string("0");
            packet.add_string(Database);
            packet.add_string(Program);
            byte[] data = new byte[1];
            data[0] = 2; // A standard Login.
            packet.add_bytes(data);
            // The one-byte array is reused. This is safe only if add_bytes has already copied the
            // login-kind byte before it is overwritten here.
            data[0] = Compression;
            packet.add_bytes(data);

            List<byte> buffer = null;

            int status = -1;

            try
            {
                buffer = packet.MakePacket((int)PacketId.ConnectLogin, false);

                if (buffer != null)
                {
                    status = this.Send(buffer);
                }
            }
            catch(Exception ex)
            {
                error_msg = "ReConnect: Exception thrown when attempting to send data: " + ex.Message;
                return (int)ErrorCodes.Invalid_Buffer;
            }

            if (status != (int)ErrorCodes.Success)
            {
                error_msg = "ReConnect: Send failed with return code: " + Convert.ToString(status);
                return (status);
            }

            List<byte> buffer_list = new List<byte>();

            try
            {
                status = this.Receive(buffer_list);
            }
            catch (Exception ex)
            {
                error_msg = "ReConnect: Exception thrown when attempting to retrieve data: " + ex.Message;
                return (int)ErrorCodes.Invalid_Buffer;
            }

            PacketParser parser = null;

            try
            {
                parser = new PacketParser(buffer_list);
            }
            catch (Exception ex)
            {
                error_msg = "ReConnect: Exception thrown when attempting to load parser with retrieved data: " + ex.Message;
                return (int)ErrorCodes.Invalid_Buffer;
            }

            if (status != (int)ErrorCodes.Success)
            {
                if (parser != null)
                {
                    ErrorMessage = parser.ParseError();
                }
                else
                {
                    ErrorMessage = "ReConnect: Unable to create PacketParser, null returned.";
                }

                error_msg = ErrorMessage;
                // A refused login also closes the socket, so the next request starts from a fresh
                // connect.
                Disconnect();
                return (status);
            }

            // The reply carries three ints in order: server version, connection id and database
            // type.
            this.ServerVersion = parser.get_int();
          
            ConnectionId = parser.get_int();

            DatabaseType = parser.get_int();

            // A reply too short for these reads is reported through the parser's ErrorMessage and
            // ErrorId rather than an exception, and those replace the return status.
            if (parser.ErrorMessage.Length > 0)
            {
                ErrorMessage = parser.ErrorMessage;

                error_msg = ErrorMessage;

                status = parser.ErrorId;
            }
            
            // A value of 0 means no timeout, so later reads block until data arrives or the socket
            // fails.
            this.tcpClient.ReceiveTimeout = 0;

            return (status);
        }

        /// <summary>
        /// Closes and nulls the stream and client and swallows close errors, so it can be called at
        /// any time, even twice.
        /// </summary>
        public void Disconnect()
        {
            GalleDor.CPGlobals.DisconnectCount++;
            if (NStream != null)
            {
                try
                {
                    NStream.Close();
                    NStream.Dispose();
                }
                catch
                {

                }
                NStream = null;
            }

            if (this.tcpClient != null)
            {
                try
                {
                    this.tcpClient.Close();
                }
                catch
                {

                }
                this.tcpClient = null;
            }
        }

        /// <summary>
        /// Writes the whole packet in a single Write call. Any exception becomes Invalid_Buffer,
        /// and a missing socket or stream becomes Data_Not_Sent.
        /// </summary>
        public int Send(List<byte> buffer)
        {
            int result = (int)ErrorCodes.Success;

            if (tcpClient == null || NStream == null)
            {
                return ((int)ErrorCodes.Data_Not_Sent);
            }

            try
            {
                if (NStream.CanWrite)
                {
                    byte[] data = buffer.ToArray();

                    NStream.Write(data, 0, data.Length);
                }
                else
                {
                    result = (int)ErrorCodes.Data_Not_Sent;
                }
            }
            catch
            {
                result = (int)ErrorCodes.Invalid_Buffer;
            }

            return (result);
        }

        /// <summary>
        /// Reads one reply into buffer. Without a client or stream it returns Success and leaves
        /// buffer untouched, so callers then parse whatever the list already held.
        /// </summary>
        public int Receive(List<byte> buffer)
        {
            if (tcpClient == null || NStream == null)
            {
                return (int)ErrorCodes.Success;
            }

            buffer.Clear();

            byte[] header = new byte[5];

            ErrorMessage = string.Empty;

            int result = (int)ErrorCodes.Success;

            int header_bytes_read;

            header_bytes_read = -1;

            try
            {
                int header_bytes;
                header_bytes_read = 0;
                // A single Read may return fewer bytes than asked for. The loop keeps reading
                // until all five header bytes are in, and stops early only when Read returns 0
                // because the peer closed.
                while (header_bytes_read < header.Length && (header_bytes = NStream.Read(header, header_bytes_read, header.Length - header_bytes_read)) > 0)
                {
                    header_bytes_read += header_bytes;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Receive: Execption thrown while reading header: " + ex.Message;
                return (int)ErrorCodes.Invalid_Buffer;
            }

            if (header_bytes_read < header.Length)
            {
                ErrorMessage = "Receive: No packet header received.";
                result = (int)ErrorCodes.Invalid_Host;
                return (result);
            }

            int CPbufferLength = -1;

            try
            {
                // The first four header bytes are the payload length, read in the machine's byte
                // order.
                CPbufferLength = BitConverter.ToInt32(header, 0);
            }
            catch
            {

            }

            byte status = header[(int)PacketHeader.STATUS];

            bool compress = (status & (int)CP_Header_Status_Flags.COMPRESSED_DATA_HEADER) != 0;

            bool secured = (status & (int)CP_Header_Status_Flags.SECURED_DATA) != 0;

            // A length of zero or less reads no payload and returns Success with an empty buffer.
            if (CPbufferLength > 0)
            {
                byte[] payload = null;

                try
                {
                    payload = new byte[CPbufferLength];
                }
                catch (Exception ex)
                {
                    ErrorMessage = "Receive: Exception thrown when allocating data buffer. Unable to load received data: " + ex.Message;
                    return (int)ErrorCodes.Invalid_Buffer;
                }
                int payload_bytes_read = -1;

                try
                {
                    payload_bytes_read = NStream.Read(payload, 0, CPbufferLength);
                }
                catch (Exception ex)
                {
                    ErrorMessage = "Receive: Exception thrown reading data: " + ex.Message;
                    return (int)ErrorCodes.Invalid_Buffer;
                }
                // Large payloads arrive in pieces. For example, if the header says 1000 bytes and
                // the first Read returns 600, the loop then asks for the remaining 400 at offset
                // 600.
                int req_data = CPbufferLength - payload_bytes_read;
                try
                {
                    while (req_data > 0)
                    {
                        int additional_bytes = NStream.Read(payload, payload_bytes_read, req_data);

                        // A zero-byte read means the peer closed. The loop stops, and the check
                        // below reports how many bytes were missing.
                        if (additional_bytes == 0)
                        {
                            break;
                        }
                        payload_bytes_read += additional_bytes;
                        req_data = CPbufferLength - payload_bytes_read;
                    }
                }
                catch(Exception ex)
                {
                    ErrorMessage = "Receive: Exception thrown when receiving additional data: " + ex.Message;
                    return (int)ErrorCodes.Invalid_Buffer;
                }

                if (payload_bytes_read != CPbufferLength)
                {
                    ErrorMessage = "Receive: Expected: " + Convert.ToString(CPbufferLength) + " bytes, received: " + Convert.ToString(payload_bytes_read);
                    result = (int)ErrorCodes.Data_Not_Sent;
                    return (result);
                }

                // A compressed payload starts with a 4-byte uncompressed size followed by zlib
                // data. For a 100-byte payload, bytes 4 through 99, which is 96 bytes, are
                // decompressed.
                if (compress)
                {
                    int uncompressed_size = BitConverter.ToInt32(payload, 0);

                    int compressedDataSizeToRead = CPbufferLength - 4;  //Reduce by the count for another int, holds the uncompressed data size.

                    byte[] compressedData = new byte[compressedDataSizeToRead]; //Hold just the compressed data.

                    Array.ConstrainedCopy(payload, 4, compressedData, 0, compressedDataSizeToRead);   //Copy from payload, 4 bytes in, compressedDataSizeToRead, into compressedData. Skips the original uncompressed count.

                    Array.Resize(ref payload, uncompressed_size);

                    try
                    {
                        payload = Ionic.Zlib.ZlibStream.UncompressBuffer(compressedData);

                        buffer.InsertRange(0, payload);

                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = "Receive: Exception caught while decompressing data: " + ex.Message;
                        result = (int)ErrorCodes.Decompress_Error;
                    }
              }
                else
                {
                    buffer.InsertRange(0, payload);
                }

                // A payload flagged as secured is still copied into buffer but returned as
                // Invalid_Host without a message. RunReport and RunProcess rely on this to parse
                // it as an error.
                if (secured)
                {
                    result = (int)ErrorCodes.Invalid_Host;
                }
            }
            return (result);
        }

        /// <summary>
        /// Passed as the async state to BeginConnect.
        /// </summary>
        private class State
        {
            public TcpClient Client { get; set; }
            public bool Success { get; set; }
        }
    }
}
