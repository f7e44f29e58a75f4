using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace CpNetApi
{
    // Request and reply frames: 4 bytes little-endian payload length, one status byte, then the
    // payload. A request's payload starts with its PacketId as a 4-byte integer.
    // Fields: integers little-endian, strings Latin-1 ended by a 0 byte, report output plain text.
    public enum PacketId
    {
        SendNop = 1,
        GetServerVersion = 2,
        ConnectLogin = 3,
        Query = 4,
        RunReport = 5,
        RunProcess = 6,
        GetFileSeqInfo = 7
    }

    public enum ErrorCodes
    {
        Success = 0,
        Invalid_Login = 1,
        Invalid_Host = 2,
        No_Host = 3,
        Connect_Failed = 4,
        Data_Not_Sent = 5,
        Invalid_Buffer = 6,
        Decompress_Error = 7
    }

    // Offsets into the reply header.
    public enum PacketHeader
    {
        STATUS = 4
    }

    [Flags]
    public enum CP_Header_Status_Flags
    {
        // The payload is an Int32 uncompressed size followed by zlib data.
        COMPRESSED_DATA_HEADER = 1,
        // This client reads no secured payloads, so Receive fails on this flag; the server sets it
        // on an error reply, whose payload ParseError reads.
        SECURED_DATA = 2
    }

    // First byte of a reply to a Query packet. 1 is also the version byte of a result set, so a
    // SELECT reply read by Sql gives its row count.
    public enum CP_TYPES
    {
        cpCOMMAND_RESULT = 1
    }

    // Second byte of a command result; for a SELECT it is the result set's use-columns flag.
    public enum QueryType
    {
        QUERY_SELECT = 1,
        QUERY_INSERT = 2
    }

    public enum FieldType
    {
        ftString,
        ftCharacter,
        ftBoolean,
        ftInteger,
        ftShort,
        ftFloat,
        ftCurrency,
        ftDate,
        ftTime
    }

    public class FieldInfo
    {
        public string fieldname;
        public FieldType fieldtype;
        public short size;
        public string displaylabel;
    }

    public static class cputilities
    {
        public static void Log(string message)
        {
            try
            {
                Debug.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + message);
            }
            catch
            {
            }
        }
    }

    /// <summary>Builds one request: fields are appended in order, then framed by MakePacket.</summary>
    public class Packet
    {
        internal static readonly Encoding TextEncoding = Encoding.Latin1;

        private readonly List<byte> _data = new List<byte>();

        public void add_bytes(byte[] b)
        {
            _data.AddRange(b);
        }

        public void add_int(int i)
        {
            _data.AddRange(BitConverter.GetBytes(i));
        }

        public void add_short(short s)
        {
            _data.AddRange(BitConverter.GetBytes(s));
        }

        public void add_string(string s)
        {
            _data.AddRange(TextEncoding.GetBytes(s ?? ""));
            _data.Add(0);
        }

        /// <summary>Frames the fields as a request of type packetId. This client sends no
        /// compressed requests, so compress is always false.</summary>
        public List<byte> MakePacket(int packetId, bool compress)
        {
            List<byte> buffer = new List<byte>(BitConverter.GetBytes(_data.Count + 4));
            buffer.Add(0);
            buffer.AddRange(BitConverter.GetBytes(packetId));
            buffer.AddRange(_data);
            return buffer;
        }
    }

    /// <summary>
    /// Reads one reply payload from the start. Binary reads past the end give 0 and set
    /// ErrorMessage; text reads give null or "" there.
    /// </summary>
    public class PacketParser
    {
        private readonly List<byte> _buffer;
        private int _pos;

        public string ErrorMessage { get; private set; } = "";
        public int ErrorId { get; private set; }

        public PacketParser(List<byte> buffer)
        {
            _buffer = buffer ?? new List<byte>();
        }

        private bool Need(int count)
        {
            if (_pos + count <= _buffer.Count)
                return true;
            ErrorMessage = "PacketParser: Unexpected end of data.";
            ErrorId = (int)ErrorCodes.Invalid_Buffer;
            _pos = _buffer.Count;
            return false;
        }

        private byte[] Take(int count)
        {
            byte[] b = _buffer.GetRange(_pos, count).ToArray();
            _pos += count;
            return b;
        }

        public bool Eof()
        {
            return _pos >= _buffer.Count;
        }

        public void BackUp(int count)
        {
            _pos = Math.Max(0, _pos - count);
        }

        public byte get_byte()
        {
            return Need(1) ? Take(1)[0] : (byte)0;
        }

        public char get_char()
        {
            return (char)get_byte();
        }

        public bool get_bool()
        {
            return get_byte() != 0;
        }

        public short get_short()
        {
            return Need(2) ? BitConverter.ToInt16(Take(2), 0) : (short)0;
        }

        public int get_int()
        {
            return Need(4) ? BitConverter.ToInt32(Take(4), 0) : 0;
        }

        public string get_string()
        {
            if (Eof())
                return null;
            int end = _buffer.IndexOf(0, _pos);
            if (end < 0)
                end = _buffer.Count;
            string s = Packet.TextEncoding.GetString(Take(end - _pos));
            if (!Eof())
                _pos++;
            return s;
        }

        public void cleanup_carriagereturns()
        {
            _buffer.RemoveAll(b => b == (byte)'\r');
        }

        // Text up to the next stop byte, which is consumed but not returned.
        private string ReadText(byte stop1, byte stop2)
        {
            int start = _pos;
            while (_pos < _buffer.Count && _buffer[_pos] != stop1 && _buffer[_pos] != stop2)
                _pos++;
            string s = Packet.TextEncoding.GetString(_buffer.GetRange(start, _pos - start).ToArray());
            if (_pos < _buffer.Count)
                _pos++;
            return s;
        }

        /// <summary>The next line of report output, "" when there is none.</summary>
        public string get_headerline()
        {
            return ReadText((byte)'\n', (byte)'\n');
        }

        /// <summary>The next '^'-separated field of a report line: "" at the end of a row, null at
        /// the end of the data.</summary>
        public string get_field()
        {
            if (Eof())
                return null;
            return ReadText((byte)'^', (byte)'\n');
        }

        /// <summary>An error reply: its code as an Int32, then its message.</summary>
        public string ParseError()
        {
            if (_buffer.Count == 0)
                return "No reply received from the server.";
            _pos = 0;
            ErrorId = get_int();
            ErrorMessage = get_string() ?? "";
            return ErrorMessage;
        }
    }

    /// <summary>Result of CanConnect() when the server answers.</summary>
    public static class ServerResult
    {
        public const int SUCCESS = (int)ErrorCodes.Success;
    }
}
