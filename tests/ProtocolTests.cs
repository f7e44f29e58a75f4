using System;
using System.Collections.Generic;
using System.Text;
using CpNetApi;
using Xunit;

namespace GalleDor.Tests
{
    public class ProtocolTests
    {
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
            Assert.Equal(DateTime.MinValue, list.FieldValues.Rows[1]["plant_date"]);
            Assert.Equal(0, list.FieldValues.Rows[1]["rowseq"]);
            Assert.Equal(1, report.GetTable("loc").RowCount);
        }

        [Fact]
        public void ReportRowWithExtraFieldIsRejected()
        {
            string text = "list^trackid^\nlist^T1^X^\n";
            var report = new ReportResult();
            Assert.Contains("Additional data", report.ParseReport(new PacketParser(new List<byte>(Encoding.Latin1.GetBytes(text)))));
        }

        [Fact]
        public void ErrorReplyGivesItsMessage()
        {
            var parser = new PacketParser(Payload(6, "no such table: nothing"));
            Assert.Equal("no such table: nothing", parser.ParseError());
            Assert.Equal(6, parser.ErrorId);
        }

        [Fact]
        public void ShortReplySetsErrorInsteadOfThrowing()
        {
            var parser = new PacketParser(Payload((short)1));
            Assert.Equal(0, parser.get_int());
            Assert.NotEqual("", parser.ErrorMessage);
            Assert.Null(parser.get_string());
        }
    }
}
