/*
 * Runs the device library over TCP and UDP against a StandIn device on loopback addresses. It
 * covers connecting, broadcast discovery, reading the name, writing and reading back a gain,
 * meters, presets, error acks and unplugging. It also covers network scanning, receive-side
 * framing, online timeouts and send-queue merging. The constructor sets up the shared table and
 * starts the send thread. Dispose closes the connection, stops the device and clears the static
 * table and queues. Library events may fire on other threads, so handlers append to _events under
 * a lock and Until polls for the expected entry.
 */
using System.Data;
using DevOperate;
using Device;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The device library's sending and receiving against the stand-in device.
    /// </summary>
    public class DeviceProtocolTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets a fresh device.
        /// </summary>
        readonly StandIn _device = StandIn.Start(null, TextWriter.Null);
        readonly List<string> _events = new List<string>();

        public DeviceProtocolTests()
        {
            DevHelper.InlitTable();
            TcpSend.SendThreadStart();
        }

        public void Dispose()
        {
            TcpSend.CloseTCP("127.0.0.2");
            _device.Stop();
            CSysMess.ProjectDt = null;
            TcpSend.DevFrameList.Clear();
        }

        /// <summary>
        /// Polls done every 10 ms and fails the test with "timed out" once ms have passed.
        /// </summary>
        public static void Until(Func<bool> done, int ms = 5000)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The model's module and default tables as the app loads them from Assets/xml.
        /// </summary>
        public static (DataTable, DataTable) Tables(uint proid)
        {
            // Reads each table's schema and data from the assets, then copies only the rows for
            // proid into a clone with the same columns.
            string dir = StandIn.FindAssets();
            DataTable Read(string name)
            {
                DataTable t = new DataTable();
                t.ReadXmlSchema(Path.Combine(dir, name + ".xml"));
                t.ReadXml(Path.Combine(dir, name + "Data.xml"));
                DataTable mine = t.Clone();
                foreach (DataRow r in t.Select("proid='" + proid + "'"))
                    mine.Rows.Add(r.ItemArray);
                return mine;
            }
            return (Read("ModuleDt"), Read("DefValueDt"));
        }

        /// <summary>
        /// Each handler records a tagged string that Saw looks for.
        /// </summary>
        void Record(string key, uint err) { lock (_events) _events.Add("ack " + err); }
        void Vu(string key) { lock (_events) _events.Add("vu " + key); }
        void Online(string key) { lock (_events) _events.Add("online " + key); }
        bool Saw(string e) { lock (_events) return _events.Contains(e); }

        [Fact]
        public void ReadWriteAndMetersRoundTrip()
        {
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = "g1";
            dr["ip"] = "127.0.0.2";
            CSysMess.ProjectDt.Rows.Add(dr);
            ProDevInf found = null;
            // The handlers are kept in locals so the finally block can remove the same delegates.
            // Otherwise they would stay on the static events and fire during later tests.
            DataReceive.NewEvents add = (k, bm, inf) => found = inf;
            string name = null;
            DataReceive.ReadNameEvents named = (k, n) => name = k + ":" + n.ToString().TrimEnd('\0');
            TcpSend.OffLineEvents off = k => { lock (_events) _events.Add("off " + k); };
            DataReceive.AddDeviceEvents += add;
            DataReceive.ReadNameEvent += named;
            DataReceive.RecAckEvents += Record;
            DataReceive.DspVuEvents += Vu;
            DataReceive.OnLineState += Online;
            TcpSend.DevOffLine += off;
            try
            {
                Assert.True(TcpSend.ConnectTCP("127.0.0.2", 5001));
                // The broadcast makes the device identify itself, and AddDeviceEvents reports
                // model 4097 with a nonzero CPU id.
                FrameBuild.Broadcast("g1");
                Until(() => found != null);
                Assert.Equal(4097u, found.ProId);
                Assert.NotEqual(0u, found.CpuId);

                var (md, def) = Tables(4097);
                DevMess mess = DevHelper.InlitDevMess(md, def, dr);
                mess.PresetFlag = new byte[32];
                dr["mess"] = mess;
                // Reading the device name also raises OnLineState and marks the DevMess online.
                FrameBuild.BuildFrame(dr, mess.DevName, CFunIndex.F_READ_DEVNAME, false);
                Until(() => name != null && Saw("online g1"));
                Assert.Equal("g1:DSP 8x8", name);
                Assert.True(mess.Online);

                ProGain gain = mess.GainList["In1"];
                gain.Gain.Value = -6.5f;
                gain.Gain.Mute = 0;
                // UpdateAm queues a write of -6.5. Clearing the local value afterwards means only
                // the following read can bring -6.5 back from the device.
                FrameBuild.UpdateAm(dr, gain);
                gain.Gain.Value = 0;
                FrameBuild.BuildFrame(dr, gain, CFunIndex.F_ReadData, false);
                Until(() => gain.Gain.Value != 0);
                Assert.Equal(-6.5f, gain.Gain.Value);

                // Waits until even Out7 has risen above the initial -500, so all meter values have
                // arrived.
                FrameBuild.BuildVuFrame(dr);
                Until(() => Saw("vu g1") && mess.DspVuList["Out7"].DspVu.Level > -500);
                Assert.Equal(-26.5f, mess.DspVuList["In1"].DspVu.Level);

                // The preset info read fills PresetFlag (1 set, 2 not), and the name request for
                // preset 1 fills ArchiveNames[1].
                FrameBuild.BuildFrame(dr, new DevOperate.DevOpr.ProPresetInfoGet(), CFunIndex.F_ReadPreset2, false);
                FrameBuild.BuildFrame(dr, new DevOperate.DevOpr.ProPresetSave { PresetNo = 1 }, CFunIndex.F_PresetName, false);
                Until(() => mess.ArchiveNames[1] != null);
                Assert.Equal(1, mess.PresetFlag[1]);
                Assert.Equal(0, mess.PresetFlag[2]);
                Assert.Equal("Default", mess.ArchiveNames[1]);

                // Module index 9999 is unknown to the device, which answers with an ack carrying
                // error 1.
                ProGain unknown = new ProGain { DevModule = { Index = 9999 } };
                FrameBuild.BuildFrame(dr, unknown, CFunIndex.F_ReadData, false);
                Until(() => Saw("ack 1"));

                // Unplugging drops the link. DevOffLine fires for the row and its DevMess goes
                // offline.
                _device.Command("unplug 1");
                Until(() => Saw("off g1"));
                Assert.False(mess.Online);
            }
            finally
            {
                DataReceive.AddDeviceEvents -= add;
                DataReceive.ReadNameEvent -= named;
                DataReceive.RecAckEvents -= Record;
                DataReceive.DspVuEvents -= Vu;
                DataReceive.OnLineState -= Online;
                TcpSend.DevOffLine -= off;
            }
        }

        [Fact]
        public void ScanFindsBothDevicesThroughTheirProtocols()
        {
            Dictionary<string, NetDev> found = Scan();
            Assert.Equal(5001, found["127.0.0.2"].PortNo);
            Assert.Null(found["127.0.0.2"].netComm);
            Assert.Equal(5002, found["127.0.0.3"].PortNo);
            Assert.Equal(0x82, found["127.0.0.3"].netComm.cmd);
            Assert.Equal("DSP 4x4", found["127.0.0.3"].DevName);
            Assert.All(found.Values, d => Assert.Equal(NetDev.NetWorkType.TCP, d.workType));

            // The phone joins another network: a new scanner binds the ports the old one held.
            Android.Net.Wifi.WifiInfo.Address = System.Net.IPAddress.Parse("127.0.0.10");
            try
            {
                Assert.Equal(2, Scan().Count);
            }
            finally
            {
                Android.Net.Wifi.WifiInfo.Address = System.Net.IPAddress.Loopback;
            }
        }

        /// <summary>
        /// ScanStart broadcasts a search. Each found device triggers a parameter request built from
        /// its own frame, and each parameter reply is stored under its IP. The scan waits until
        /// both devices have answered.
        /// </summary>
        static Dictionary<string, NetDev> Scan()
        {
            var scan = new ScanNetWorkDev(Android.App.Application.Context);
            var found = new Dictionary<string, NetDev>();
            ScanNetWorkDev.NetDeviceEvents ask = d => scan.ScanStart(d.GetParaPackageFrame());
            ScanNetWorkDev.NetDeviceEvents para = d => { lock (found) found[d.IP] = d; };
            ScanNetWorkDev.FoundNetDeviceEvents += ask;
            ScanNetWorkDev.GetNetDeviceParaEvents += para;
            try
            {
                scan.ScanStart();
                Until(() => { lock (found) return found.Count == 2; });
            }
            finally
            {
                ScanNetWorkDev.FoundNetDeviceEvents -= ask;
                ScanNetWorkDev.GetNetDeviceParaEvents -= para;
            }
            return found;
        }

        [Fact]
        public void ReceiverSkipsNoiseAndBadFrames()
        {
            // A bare listener plays the peer, so the test can write arbitrary bytes into the
            // receive stream.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Parse("127.0.0.6"), 5006);
            listener.Start();
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = "noisy";
            dr["ip"] = "127.0.0.6";
            dr["mess"] = new DevMess();
            CSysMess.ProjectDt.Rows.Add(dr);
            var names = new List<string>();
            DataReceive.ReadNameEvents named = (k, n) => { lock (names) names.Add(n.ToString()); };
            DataReceive.ReadNameEvent += named;
            try
            {
                Assert.True(TcpSend.ConnectTCP("127.0.0.6", 5006));
                using (var peer = listener.AcceptTcpClient())
                {
                    // Name builds a genuine name frame. Raising its last byte corrupts the
                    // checksum that QueuedWritesOfOneParameterMerge checks.
                    byte[] Name(string text) => FrameBuild.BuildFrame(dr, new ProDevName { DevName = text.PadRight(16, '\0').ToCharArray() }, CFunIndex.F_ReadDevName).Data;
                    byte[] bad = Name("Bad");
                    bad[bad.Length - 1]++;
                    // Three noise bytes, the corrupted frame and a good frame arrive together.
                    // Only "Good" may be reported, and the extra 100 ms gives a late report from
                    // the bad frame time to show up.
                    byte[] stream = new byte[] { 1, 2, 3 }.Concat(bad).Concat(Name("Good")).ToArray();
                    peer.GetStream().Write(stream, 0, stream.Length);
                    Until(() => { lock (names) return names.Count > 0; });
                    Thread.Sleep(100);
                    Assert.Equal(new[] { "Good" }, names);
                }
            }
            finally
            {
                DataReceive.ReadNameEvent -= named;
                TcpSend.CloseTCP("127.0.0.6");
                listener.Stop();
            }
        }

        [Fact]
        public void UnansweredOnlineTestsTakeADeviceOffline()
        {
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = "quiet";
            dr["mess"] = new DevMess { Online = true };
            CSysMess.ProjectDt.Rows.Add(dr);
            DataReceive.OnLineState += Online;
            try
            {
                // Three unanswered online tests leave the device online. The fourth marks it
                // offline and raises OnLineState.
                for (int i = 0; i < 3; i++)
                    Assert.Equal(CFunIndex.F_OnlineTest, FrameBuild.OnlineTest(dr).Fun);
                Assert.True(((DevMess)dr["mess"]).Online);
                FrameBuild.OnlineTest(dr);
                Assert.False(((DevMess)dr["mess"]).Online);
                Assert.True(Saw("online quiet"));
            }
            finally
            {
                DataReceive.OnLineState -= Online;
            }
        }

        [Fact]
        public void QueuedWritesOfOneParameterMerge()
        {
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = "nolink";
            CSysMess.ProjectDt.Rows.Add(dr);
            // Stopping the send thread keeps queued frames in place for inspection.
            TcpSend.SendThreadClose();
            Thread.Sleep(50);
            ProGain gain = new ProGain { DevModule = { Index = 3 } };
            // The first write queues value 0, yet the first frame later carries 5. So later writes
            // of the same gain update the queued frame instead of adding one.
            FrameBuild.UpdateAm(dr, gain);
            gain.Gain.Value = 5;
            FrameBuild.UpdateAm(dr, gain);
            FrameBuild.UpdateAm(dr, gain, false);
            // A null parameter gives a null frame.
            Assert.Null(FrameBuild.BuildFrame(dr, null, CFunIndex.F_ReadData));
            for (uint i = 1; i <= 2; i++)
                FrameBuild.BuildFrame(dr, new DevOperate.DevOpr.ProPresetSave { PresetNo = i }, CFunIndex.F_PresetName, false);
            Queue<DataFrame> queue = TcpSend.DevFrameList["nolink"];
            Assert.Equal(4, queue.Count);
            byte[] data = queue.Peek().Data;
            Assert.Equal(5f, BitConverter.ToSingle(data, 10));
            // The last byte of a frame is the checksum over all bytes before it.
            Assert.Equal(FrameBuild.Checksum(data, data.Length - 1), data[data.Length - 1]);
        }
    }
}
