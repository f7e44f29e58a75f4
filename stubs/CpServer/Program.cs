// Stand-in for the CP server: answers the GalleDor client's CP protocol (see the README section
// "The CP protocol as this client speaks it") from a SQLite database.
// Usage: CpServer <port> <database file>. Listens on 127.0.0.1; the database name a client logs in
// to is the file name without its extension. A missing file is created from seed.sql.

using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

static class CpServer
{
    // The text CPConnection.Initialize appends to the password before hashing, as it stands there.
    const string PasswordSalt = "<PASSWORD_SALT_PLACEHOLDER>";
    const byte ProtocolVersion = 32;
    const short ServerVersion = 1;
    static readonly Encoding Latin1 = Encoding.Latin1;

    static string _connectionString;
    static string _databaseName;
    static int _lastConnectionId;

    // A report: the table it fills, one SELECT, and the report parameters bound as $NAME (NULL when
    // the client does not send one).
    record Report(string Table, string Sql, params string[] Parameters);

    static readonly Dictionary<string, Report> Reports = new()
    {
        ["cl/mob_getproducts3"] = new Report("prods",
            @"SELECT p.product, p.pltno, pl.pltnme, pl.genus, p.proddesc, p.size, p.type, p.grade,
                     p.sizename, p.typename, p.gradename, p.upc
              FROM products p JOIN plants pl ON pl.pltno = p.pltno
              WHERE $PLTNO IS NULL OR p.pltno = $PLTNO
              ORDER BY pl.pltnme, p.product", "PLTNO"),
        ["cl/mob_getinventory3"] = new Report("list",
            @"SELECT s.trackid, s.pltno, s.product, p.size, p.type, p.grade, s.productiontype,
                     t.description AS pntypedesc, s.plant_date, s.selldate, s.act_end, s.unsprd,
                     s.rsvprd, s.rowseq, s.locseg, s.sortstring, s.description, s.category, s.relno,
                     s.notes, s.notes1, s.notes2, s.notes3, s.spec01, s.lockorderno
              FROM stock s
              LEFT JOIN products p ON p.product = s.product
              LEFT JOIN productiontypes t ON t.productiontype = s.productiontype
              WHERE s.source = $SOURCE
              ORDER BY s.sortstring, s.trackid", "SOURCE"),
        ["cl/mob_gettransactions"] = new Report("trx",
            "SELECT * FROM ivtrxd WHERE trackid = $TRACKID ORDER BY id", "TRACKID"),
    };

    static int Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out int port))
        {
            Console.Error.WriteLine("Usage: CpServer <port> <database file>");
            return 2;
        }
        string dbFile = Path.GetFullPath(args[1]);
        _databaseName = Path.GetFileNameWithoutExtension(dbFile);
        // No pooling: disposing a connection closes it, which rolls back a BEGIN left open.
        _connectionString = new SqliteConnectionStringBuilder { DataSource = dbFile, Pooling = false }.ToString();

        if (!File.Exists(dbFile))
            CreateDatabase(dbFile);

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        int actualPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        Console.WriteLine($"CpServer listening on 127.0.0.1:{actualPort}, database {_databaseName}");

        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void CreateDatabase(string dbFile)
    {
        string seed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql"));
        try
        {
            using var db = new SqliteConnection(_connectionString);
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = seed;
            cmd.ExecuteNonQuery();
        }
        catch
        {
            File.Delete(dbFile);   // so that the next start seeds again
            throw;
        }
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            using (var db = new SqliteConnection(_connectionString))
            {
                db.Open();
                NetworkStream stream = client.GetStream();
                bool loggedIn = false;
                var header = new byte[5];
                while (true)
                {
                    try
                    {
                        stream.ReadExactly(header);
                    }
                    catch (EndOfStreamException)
                    {
                        return;   // the client closed the connection
                    }
                    var payload = new byte[BitConverter.ToInt32(header, 0)];
                    stream.ReadExactly(payload);
                    var request = new Request(payload);
                    int packetId = request.Int();

                    byte status = 0;
                    byte[] reply;
                    try
                    {
                        reply = Handle(packetId, request, db, ref loggedIn);
                    }
                    catch (Exception ex)
                    {
                        status = 2;
                        var w = new Writer();
                        w.Int(ex is SqliteException se ? se.SqliteErrorCode : 1);
                        w.Str(ex.Message);
                        reply = w.ToArray();
                    }

                    var frame = new byte[5 + reply.Length];
                    BitConverter.GetBytes(reply.Length).CopyTo(frame, 0);
                    frame[4] = status;
                    reply.CopyTo(frame, 5);
                    stream.Write(frame, 0, frame.Length);
                }
            }
        }
        catch (Exception ex) when (ex is IOException || ex is SocketException)
        {
            // The connection dropped; its database connection has been disposed.
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("CpServer: connection ended: " + ex.Message);
        }
    }

    static byte[] Handle(int packetId, Request request, SqliteConnection db, ref bool loggedIn)
    {
        var w = new Writer();
        switch (packetId)
        {
            case 1:   // no-op
                return w.ToArray();
            case 2:   // server info
                w.Byte(ProtocolVersion);
                w.Short(ServerVersion);
                w.Byte(0);   // no SSL
                return w.ToArray();
            case 3:   // login
                loggedIn = false;
                Login(request, db);
                loggedIn = true;
                w.Int(ServerVersion);
                w.Int(Interlocked.Increment(ref _lastConnectionId));
                w.Int(0);   // database type
                return w.ToArray();
        }
        if (!loggedIn)
            throw new Exception("Not logged in.");
        switch (packetId)
        {
            case 4:
                Query(request.Str(), db, w);
                return w.ToArray();
            case 5:
                RunReport(request, db, w);
                return w.ToArray();
            default:
                throw new Exception($"Packet {packetId} is not supported by this server.");
        }
    }

    static void Login(Request request, SqliteConnection db)
    {
        string user = request.Str();
        byte[] hash = request.Bytes(16);
        request.Str();                 // "0"
        string database = request.Str();
        request.Str();                 // program
        request.Byte();                // login type
        request.Byte();                // compression (replies are never compressed)

        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT password FROM users WHERE name = $name";
        cmd.Parameters.AddWithValue("$name", user);
        string password = cmd.ExecuteScalar() as string;
        if (password == null || !MD5.HashData(Encoding.ASCII.GetBytes(password + PasswordSalt)).SequenceEqual(hash))
            throw new Exception("Login failed: invalid user name or password.");
        if (database != _databaseName)
            throw new Exception($"Login failed: unknown database '{database}'.");
    }

    static void Query(string sql, SqliteConnection db, Writer w)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        using var reader = cmd.ExecuteReader();
        if (reader.FieldCount > 0)
        {
            var (types, rows) = ReadAll(reader);
            int n = reader.FieldCount;
            w.Byte(1);   // version
            w.Byte(1);   // use columns
            w.Short((short)n);
            w.Int(rows.Count);
            for (int i = 0; i < n; i++)
                w.Short((short)Math.Min(short.MaxValue, rows.Select(r => r[i].Length).DefaultIfEmpty(0).Max()));
            foreach (byte t in types)
                w.Byte(t);
            for (int i = 0; i < n; i++)
                w.Str(reader.GetName(i));
            foreach (string[] row in rows)
                foreach (string value in row)
                    w.Str(value);
            return;
        }

        reader.Close();
        string verb = sql.TrimStart().Split((char[])null, 2)[0].ToUpperInvariant();
        bool changesRows = verb is "INSERT" or "REPLACE" or "UPDATE" or "DELETE";
        int affected = changesRows ? Math.Max(0, reader.RecordsAffected) : 0;
        w.Byte(1);
        if (verb is "INSERT" or "REPLACE")
        {
            using var idCmd = db.CreateCommand();
            idCmd.CommandText = "SELECT last_insert_rowid()";
            w.Byte(2);
            w.Int(affected);
            w.Int((int)(long)idCmd.ExecuteScalar());
        }
        else
        {
            w.Byte(3);
            w.Int(affected);
        }
    }

    static void RunReport(Request request, SqliteConnection db, Writer w)
    {
        request.Str();                       // database
        string module = request.Str();
        string script = request.Str();
        request.Str();                       // parameters text
        request.Int();                       // format
        int keyCount = request.Short();
        request.Short();
        var parms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < keyCount; i++)
            parms[request.Str()] = request.Str();

        if (!Reports.TryGetValue(module + "/" + script, out Report report))
            throw new Exception($"Unknown report: {module}/{script}");

        using var cmd = db.CreateCommand();
        cmd.CommandText = report.Sql;
        foreach (string p in report.Parameters)
            cmd.Parameters.AddWithValue("$" + p, parms.TryGetValue(p, out string v) ? v : DBNull.Value);
        using var reader = cmd.ExecuteReader();
        var (types, rows) = ReadAll(reader);

        var text = new StringBuilder(report.Table + "^");
        for (int i = 0; i < reader.FieldCount; i++)
            text.Append(reader.GetName(i)).Append('<').Append(ReportTypeName(types[i])).Append(">^");
        text.Append('\n');
        foreach (string[] row in rows)
        {
            text.Append(report.Table).Append('^');
            foreach (string value in row)
                text.Append(value.Replace('^', ' ').Replace('\r', ' ').Replace('\n', ' ')).Append('^');
            text.Append('\n');
        }
        w.Bytes(Latin1.GetBytes(text.ToString()));
    }

    // The type codes of the columns (taken before the first row is read, while the reader can
    // still tell them) and every value as text.
    static (byte[] types, List<string[]> rows) ReadAll(SqliteDataReader reader)
    {
        int n = reader.FieldCount;
        var types = new byte[n];
        for (int i = 0; i < n; i++)
            types[i] = TypeCode(reader.GetDataTypeName(i));
        var rows = new List<string[]>();
        while (reader.Read())
        {
            var row = new string[n];
            for (int i = 0; i < n; i++)
                row[i] = ValueText(reader.GetValue(i), types[i]);
            rows.Add(row);
        }
        return (types, rows);
    }

    // Query type byte from a column's declared type: 0 string, 2 bool, 3 int, 5 float, 7 date, 8 time.
    static byte TypeCode(string declared)
    {
        string t = (declared ?? "").ToUpperInvariant();
        if (t.Contains("BOOL")) return 2;
        if (t.Contains("INT")) return 3;
        if (t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB") || t.Contains("DEC") || t.Contains("NUM")) return 5;
        if (t.Contains("DATE")) return 7;
        if (t.Contains("TIME")) return 8;
        return 0;
    }

    static string ReportTypeName(byte type) => type switch
    {
        2 => "BOOL",
        3 => "INT",
        5 => "REAL",
        7 => "DATE",
        8 => "TIME",
        _ => "STRING",
    };

    static string ValueText(object value, byte type) => value switch
    {
        DBNull => "",
        long l when type == 2 => l != 0 ? "True" : "False",
        long l => l.ToString(CultureInfo.InvariantCulture),
        double d => d.ToString(CultureInfo.InvariantCulture),
        byte[] b => Latin1.GetString(b),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture),
    };

    // Reads the fields of one request payload.
    class Request
    {
        readonly byte[] _data;
        int _pos;

        public Request(byte[] data) { _data = data; }

        public byte Byte() => _data[_pos++];
        public short Short() { short s = BitConverter.ToInt16(_data, _pos); _pos += 2; return s; }
        public int Int() { int i = BitConverter.ToInt32(_data, _pos); _pos += 4; return i; }
        public byte[] Bytes(int count) { byte[] b = _data[_pos..(_pos + count)]; _pos += count; return b; }

        public string Str()
        {
            int end = Array.IndexOf(_data, (byte)0, _pos);
            if (end < 0) end = _data.Length;
            string s = Latin1.GetString(_data, _pos, end - _pos);
            _pos = Math.Min(end + 1, _data.Length);
            return s;
        }
    }

    // Builds one reply payload: little-endian integers, Latin-1 strings ended by a 0 byte.
    class Writer
    {
        readonly MemoryStream _data = new();

        public void Byte(byte b) => _data.WriteByte(b);
        public void Short(short s) => _data.Write(BitConverter.GetBytes(s));
        public void Int(int i) => _data.Write(BitConverter.GetBytes(i));
        public void Bytes(byte[] b) => _data.Write(b);
        public void Str(string s) { Bytes(Latin1.GetBytes(s ?? "")); Byte(0); }
        public byte[] ToArray() => _data.ToArray();
    }
}
