/*
 * Tests for DataOpr's conversions and row-to-object mapping, the XML helpers, and CCommon's hex,
 * id, address, search, merge and key utilities. Tests across these classes share static state such
 * as CSysMess.ProjectDt and TcpSend.DevFrameList, so the assembly attribute turns off parallel
 * runs. CCommonTests builds the project table before each test and clears both in Dispose.
 */
using System.Data;
using System.Text;
using DevOperate;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class DataOprTests
    {
        [Fact]
        public void ConversionsFallBackOnlyForNull()
        {
            // The fallback applies only to null and DBNull. Unparseable "x" gives 0, and "yes"
            // with default true gives false.
            Assert.Equal(7, DataOpr.ToInt32(null, 7));
            Assert.Equal(7, DataOpr.ToInt32(DBNull.Value, 7));
            Assert.Equal(0, DataOpr.ToInt32("x", 7));
            Assert.Equal(42u, DataOpr.ToUint32("42"));
            Assert.True(DataOpr.ToBoolean("TRUE"));
            Assert.True(DataOpr.ToBoolean(1));
            Assert.False(DataOpr.ToBoolean("yes", true));
            Assert.Equal(3.25, DataOpr.ToDouble("3.25"));
            Assert.Equal(-1.5f, DataOpr.ToFloat("-1.5"));
            Assert.Equal(2.5m, DataOpr.ToDecimal(2.5));
            // "65535" fits a ushort, but "256" overflows a byte and comes back as 0 instead of
            // throwing.
            Assert.Equal((ushort)65535, DataOpr.ToUint16("65535"));
            Assert.Equal(0, DataOpr.ToByte("256"));
            // The value is formatted into the given pattern, and DBNull gives "".
            Assert.Equal("", DataOpr.ToString(DBNull.Value, "<{0}>"));
            Assert.Equal("<5>", DataOpr.ToString(5, "<{0}>"));
            // Counts digits after the decimal point: 3.25 gives 2, 3.0 gives 0.
            Assert.Equal(2, 3.25.GetDecimalDigits());
            Assert.Equal(0, 3.0.GetDecimalDigits());
        }

        /// <summary>
        /// other has no matching column, so ToObject leaves its initializer value true.
        /// </summary>
        public class Item { public int xh { get; set; } public string unit { get; set; } public float gain { get; set; } public bool other { get; set; } = true; }

        [Fact]
        public void ToObjectFillsMatchingColumns()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("xh");
            dt.Columns.Add("unit");
            dt.Columns.Add("gain");
            DataRow row = dt.Rows.Add("3", "Desk", "-2.5");
            // Each property whose name matches a column gets that cell converted to the property's
            // type: "3" to 3 and "-2.5" to -2.5f.
            Item item = row.ToObject<Item>();
            Assert.Equal(3, item.xh);
            Assert.Equal("Desk", item.unit);
            Assert.Equal(-2.5f, item.gain);
            Assert.True(item.other);
        }

        [Fact]
        public void CreateXmlPutsDeclarationFirst()
        {
            var doc = DataOpr.CreateXml("Config", out var root);
            Assert.Equal("Config", root.Name);
            Assert.IsType<System.Xml.XmlDeclaration>(doc.FirstChild);
            var doc2 = DevExtHelper.CreateXml("Config", out var root2);
            // DevExtHelper.CreateXml must build the same XML as DataOpr.CreateXml.
            Assert.Equal(doc.OuterXml, doc2.OuterXml);
        }
    }

    public class CCommonTests : IDisposable
    {
        public CCommonTests()
        {
            DevHelper.InlitTable();
        }

        public void Dispose()
        {
            CSysMess.ProjectDt = null;
            TcpSend.DevFrameList.Clear();
        }

        [Fact]
        public void HexAndBytes()
        {
            byte[] b = { 0x0A, 0xFF, 0x10 };
            // With a count, ByteToString prints that many bytes as hex each followed by a space.
            // ByteArrToStr joins them without spaces. Without a count, ByteToString decodes UTF-8.
            Assert.Equal("0A FF ", CCommon.ByteToString(b, 2));
            Assert.Equal("0AFF10", CCommon.ByteArrToStr(b, 3));
            Assert.Equal("hé", CCommon.ByteToString(Encoding.UTF8.GetBytes("hé")));
            // true parses hex and false parses decimal. Null input gives null, and decimal "256"
            // overflows a byte and throws.
            Assert.Equal(new byte[] { 26, 255 }, CCommon.ArrStringToArrByte(new[] { "1A", "FF" }, true));
            Assert.Equal(new byte[] { 10 }, CCommon.ArrStringToArrByte(new[] { "10" }, false));
            Assert.Null(CCommon.ArrStringToArrByte(null, true));
            Assert.Throws<OverflowException>(() => CCommon.ArrStringToArrByte(new[] { "256" }, false));
            Assert.Equal(new uint[] { 1, 20 }, CCommon.ToUInt32Array(new[] { "1", "20" }));
        }

        [Fact]
        public void XmlStrToDtReadsFirstTable()
        {
            // Empty XML gives null. Otherwise each repeated child element of the root becomes a
            // row.
            Assert.Null(CCommon.XmlStrToDt(""));
            DataTable dt = CCommon.XmlStrToDt("<root><dev><id>1</id></dev><dev><id>2</id></dev></root>");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("2", dt.Rows[1]["id"]);
        }

        [Fact]
        public void AutoIdCountsPastTheLargest()
        {
            // Null table gives prefix plus 1 padded to 3 digits, "D001". With xh values 1 and 7
            // the next is 7 + 1, "D008". An empty table with width 0 gives "1".
            Assert.Equal("D001", CCommon.AutoId("D", 3, "xh", null));
            DataTable dt = new DataTable();
            dt.Columns.Add("xh");
            Assert.Equal("1", CCommon.AutoId("", 0, "xh", dt));
            dt.Rows.Add("1");
            dt.Rows.Add("7");
            Assert.Equal("D008", CCommon.AutoId("D", 3, "xh", dt));
        }

        [Fact]
        public void AddressesAvoidTakenOnes()
        {
            DataRow r = CSysMess.ProjectDt.NewRow();
            r["guid"] = "a";
            r["addr"] = 1;
            CSysMess.ProjectDt.Rows.Add(r);
            // FindMaxAddr returns the largest addr plus 1, here 2. Random addresses stay in
            // 2..65534, and a null table gives 0.
            Assert.Equal(2, CCommon.FindMaxAddr());
            for (int i = 0; i < 20; i++)
            {
                int n = CCommon.GetRandomNum();
                Assert.InRange(n, 2, 65534);
            }
            CSysMess.ProjectDt = null;
            Assert.Equal(0, CCommon.FindMaxAddr());
        }

        [Fact]
        public void BinarySearchGivesIndexOnHitAndNeighbourOnMiss()
        {
            uint[] a = { 0, 10, 20, 30 };
            // A hit returns the index, 2. In these misses it returns the nearer key rather than an
            // index: 17 gives 20, 12 gives 10.
            Assert.Equal(2, CCommon.binarysearchKey(a, 20));
            Assert.Equal(20, CCommon.binarysearchKey(a, 17));
            Assert.Equal(10, CCommon.binarysearchKey(a, 12));
        }

        [Fact]
        public void MergeCopiesSharedColumnsOnly()
        {
            DataTable src = new DataTable();
            src.Columns.Add("unit");
            src.Columns.Add("extra");
            DataRow from = src.Rows.Add("Desk", "x");
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = "keep";
            // Only columns present in both rows are copied. guid is not in src, so it keeps
            // "keep".
            CCommon.MergeDataRow(ref dr, from);
            Assert.Equal("Desk", dr["unit"]);
            Assert.Equal("keep", dr["guid"]);
        }

        [Fact]
        public void BuiltNewKeyDropsOneStaleQueue()
        {
            DataRow r = CSysMess.ProjectDt.NewRow();
            r["guid"] = "live";
            CSysMess.ProjectDt.Rows.Add(r);
            TcpSend.DevFrameList["live"] = new Queue<DataFrame>();
            TcpSend.DevFrameList["old1"] = new Queue<DataFrame>();
            TcpSend.DevFrameList["old2"] = new Queue<DataFrame>();
            // The new key parses as a GUID. With the table present, only one of the two stale
            // queues is dropped and "live" stays. With the table null, the remaining queues all
            // go.
            string key = CCommon.BuiltNewKey();
            Assert.True(Guid.TryParse(key, out _));
            Assert.Equal(2, TcpSend.DevFrameList.Count);
            Assert.True(TcpSend.DevFrameList.ContainsKey("live"));
            CSysMess.ProjectDt = null;
            CCommon.BuiltNewKey();
            Assert.Empty(TcpSend.DevFrameList);
        }

        [Fact]
        public void ClearSql()
        {
            // Empty input gives "". Otherwise the result is "delete from " followed by the table
            // name.
            Assert.Equal("", CCommon.ClearSql(""));
            Assert.Equal("delete from Project", CCommon.ClearSql("Project"));
        }

        [Fact]
        public void MyRandomStaysInRange()
        {
            // 0 gives 0, otherwise the result lies in 0..n-1.
            Assert.Equal(0, MyRandom.Ramdom(0));
            for (int i = 0; i < 50; i++)
                Assert.InRange(MyRandom.Ramdom(5), 0, 4);
        }
    }
}
