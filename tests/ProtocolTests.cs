/*
 * Checks the CpNetApi protocol code without the app: PacketParser reading reply bytes, CP_RESULT
 * and ReportResult turning replies into typed tables, and CPConnection's handling of arguments and
 * of connecting. Payload builds reply bytes by hand; the argument test uses the running server
 * replacement, and the split-header test a listener of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CpNetApi;
using Xunit;

namespace GalleDor.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Bytes go in as they are, shorts and ints in BitConverter's byte order, and strings as
        /// Latin-1 with a closing zero byte; values of any other type add nothing.
        /// </summary>
        static List<byte> Payload(params object[] fields)
        {
            var b = new List<byte>();
            foreach (object f in fields)
            {
                switch (f)
                {
                    case byte x: b.Add(x); break;
                    case short x: b.AddRange(BitConverter.GetBytes(x)); break;
                    case int x: b.AddRange(BitConverter.GetBytes(x)); break;
                    case string x: b.AddRange(Encoding.Latin1.GetBytes(x)); b.Add(0); break;
                }
            }
            return b;
        }

        [Fact]
        public void QueryReplyBecomesTypedTable()
        {
            // The names and row values all travel as strings; the type bytes 0, 3 and 5 give
            // ftString, ftInteger and ftFloat, so "7" reads back as the int 7 and "2.25" as the
            // double 2.25.
            var reply = Payload((byte)1, (byte)1, (short)3, 2,
                (short)10, (short)0, (short)0,
                (byte)0, (byte)3, (byte)5,
                "pltno", "qty", "price",
                "P1", "12", "1.5",
                "P2", "7", "2.25");

            var result = new CP_RESULT();
            Assert.Equal("", result.ParseQuery(new PacketParser(reply)));

            Assert.Equal(2, result.RowCount);
            Assert.Equal(new[] { FieldType.ftString, FieldType.ftInteger, FieldType.ftFloat }, result.FieldTypes);
            Assert.Equal(typeof(int), result.ColumnByFieldname("qty").DataType);
            Assert.Equal(7, result.FieldValues.Rows[1]["qty"]);
            Assert.Equal(2.25, result.FieldValues.Rows[1]["price"]);
            Assert.Null(result.ColumnByFieldname("missing"));
        }

        [Fact]
        public void ReportReplyBecomesTypedTables()
        {
            // Each line is caret-separated with the table name first; a table's first line lists
            // its columns, a <REAL>, <DATE> or <INT> suffix types a column, and later lines of
            // that name are rows. Lines may end in CR LF or in LF.
            string text = "list^trackid^act_end<REAL>^plant_date<DATE>^rowseq<INT>^\r\n" +
                          "loc^source^\n" +
                          "list^T1^12.5^2024-03-01^4^\n" +
                          "loc^A^\n" +
                          "list^T2^^^^\n";
            var report = new ReportResult();
            Assert.Equal("", report.ParseReport(new PacketParser(new List<byte>(Encoding.Latin1.GetBytes(text)))));

            CP_RESULT list = report.GetTable("list");
            Assert.Equal(2, list.RowCount);
            Assert.Equal(12.5, list.FieldValues.Rows[0]["act_end"]);
            Assert.Equal(new DateTime(2024, 3, 1), list.FieldValues.Rows[0]["plant_date"]);
            // Empty fields of typed columns become DateTime.MinValue and 0 instead of failing the
            // parse.
            Assert.Equal(DateTime.MinValue, list.FieldValues.Rows[1]["plant_date"]);
            Assert.Equal(0, list.FieldValues.Rows[1]["rowseq"]);
            Assert.Equal(1, report.GetTable("loc").RowCount);
        }

        [Fact]
        public void ReportRowWithExtraFieldIsRejected()
        {
            string text = "list^trackid^\nlist^T1^X^\n";
            var report = new ReportResult();
            // A row with more fields than its header gives an error containing Additional data.
            Assert.Contains("Additional data", report.ParseReport(new PacketParser(new List<byte>(Encoding.Latin1.GetBytes(text)))));

            // The data may end right after a row's last field.
            report = new ReportResult();
            Assert.Equal("", report.ParseReport(new PacketParser(new List<byte>(Encoding.Latin1.GetBytes("list^trackid^\nlist^T1^\nlist^T2^")))));
            Assert.Equal(2, report.GetTable("list").RowCount);
        }

        [Fact]
        public void UnconfiguredConnectionAsksForSettings()
        {
            // A connection that was never initialized reports this in ErrorMessage instead of
            // reaching a server.
            ReportResult report = new CPConnection().RunReport("cl", "mob_getinventory3", "", new Dictionary<string, string>());
            Assert.StartsWith("RunReport: Please configure settings.", report.ErrorMessage);
        }

        [Fact]
        public void QueryArgumentsGoInAsLiterals()
        {
            var connection = new CPConnection();
            connection.Initialize("127.0.0.1", CpServerFixture.Port, "cp", "worker", "secret");
            string error = "";
            Assert.Equal(0, connection.ReConnect(ref error));

            // The apostrophe comes back inside the value, so the argument fills {0} as one string
            // literal; the DELETE that matches nothing returns 0 with no error.
            Assert.Equal("Bob's bench", connection.Query("SELECT {0} AS `v`", "Bob's bench").FieldValues.Rows[0]["v"]);
            Assert.Equal(0, connection.Sql("DELETE FROM `ivtrxd` WHERE `trackid` = {0}", "Bob's"));
            Assert.Equal("", connection.ErrorMessage);
        }

        [Fact]
        public void ReplyHeaderMayArriveInPieces()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = Task.Run(() =>
            {
                using NetworkStream stream = listener.AcceptTcpClient().GetStream();
                var reader = new BinaryReader(stream);
                // Server info, then login.
                foreach (List<byte> reply in new[] { Payload((byte)32, (short)7, (byte)0), Payload(7, 1, 0) })
                {
                    // Reads one request: its int length, then that many bytes plus the one byte
                    // that follows the length.
                    reader.ReadBytes(reader.ReadInt32() + 1);
                    byte[] frame = BitConverter.GetBytes(reply.Count).Append((byte)0).Concat(reply).ToArray();
                    // Each frame is sent as 2 bytes, a 100 ms pause, then the rest, so the client
                    // must keep reading until the length and the byte after it are complete.
                    stream.Write(frame, 0, 2);
                    Thread.Sleep(100);
                    stream.Write(frame, 2, frame.Length - 2);
                }
            });
            var connection = new CPConnection();
            connection.Initialize("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "cp", "worker", "secret");
            string error = "";

            Assert.Equal(0, connection.ReConnect(ref error));
            Assert.Equal("", error);
            Assert.Equal(7, connection.ServerVersion);
            server.Wait();
            listener.Stop();
        }

        [Fact]
        public void ErrorReplyGivesItsMessage()
        {
            var parser = new PacketParser(Payload(6, "no such table: nothing"));
            // The reply is an int error id followed by the message, and the parser keeps both.
            Assert.Equal("no such table: nothing", parser.ParseError());
            Assert.Equal(6, parser.ErrorId);
        }

        [Fact]
        public void ShortReplySetsErrorInsteadOfThrowing()
        {
            var parser = new PacketParser(Payload((short)1));
            // Two bytes can't hold an int, so get_int returns 0 and sets ErrorMessage; after that
            // get_string returns null instead of reading on.
            Assert.Equal(0, parser.get_int());
            Assert.NotEqual("", parser.ErrorMessage);
            Assert.Null(parser.get_string());
        }
    }
}
