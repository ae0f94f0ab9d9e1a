using System.Data;
using Android.Host;
using DevOperate;
using Device;
using TouchController.Helper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app under the stand-in phone with the stand-in devices, started fresh for each test.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        public static readonly string AppDll = typeof(TouchController.MainActivity).Assembly.Location;
        readonly StringWriter _deviceLog = new StringWriter();
        readonly TextWriter _deviceOut;
        protected readonly StandIn Device;
        protected readonly StringWriter Log = new StringWriter();
        protected readonly string Data = Directory.CreateTempSubdirectory("tc").FullName;
        protected Phone Phone;

        protected AppTest()
        {
            _deviceOut = TextWriter.Synchronized(_deviceLog);
            Device = StandIn.Start(null, _deviceOut);
            StartPhone();
        }

        /// <summary>
        /// The lines the stand-in device printed for what it received.
        /// </summary>
        protected string DeviceLog
        {
            get { lock (_deviceOut) return _deviceLog.ToString(); }
        }

        /// <summary>
        /// Whether the tile whose label ends with tail shows its online mark on.
        /// </summary>
        protected static bool TileOnline(string screen, string tail)
        {
            string[] lines = screen.Split('\n');
            int i = Array.FindIndex(lines, l => l.Contains(tail));
            Assert.True(i > 0, tail + " not listed:\n" + screen);
            return lines[i - 1].Contains(" checked");
        }

        protected void StartPhone()
        {
            Phone = new Phone(Log);
            Phone.Start(AppDll, Data);
        }

        public virtual void Dispose()
        {
            StopPhone();
            Device.Stop();
            if (AppConfig.Language != "L003")
                AppConfig.Language = "L003";
        }

        /// <summary>
        /// Ends the app and clears what it left in static state, as the end of its process would.
        /// </summary>
        protected void StopPhone()
        {
            TouchController.ui.LoadingDialogUtils.CloseDialog();
            Phone.Run("wait 0");
            Phone.Stop();
            foreach (string ip in new[] { "127.0.0.2", "127.0.0.3" })
                TcpSend.CloseTCP(ip);
            CSysMess.ProjectDt = null;
            CSysMess.CurDevRow = null;
            lock (TcpSend.DevFrameList)
                TcpSend.DevFrameList.Clear();
            DevDataOpr.Inst.IsRead = false;
        }

        protected string Run(string command)
        {
            string reply = Phone.Run(command);
            Assert.False(reply.StartsWith("error"), command + ": " + reply);
            return reply;
        }

        /// <summary>
        /// Runs the commands at a person's pace: a fader sends at most once per 50 ms.
        /// </summary>
        protected void User(params string[] commands)
        {
            foreach (string command in commands)
            {
                Run(command);
                Run("wait 80");
            }
        }

        protected string Screen { get { return Phone.Run("screen"); } }

        /// <summary>
        /// Waits, as a user would look again, until the screen shows what is wanted.
        /// </summary>
        protected string WaitScreen(Func<string, bool> done, int ms = 10000)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            string screen;
            while (!done(screen = Screen))
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out; screen:\n" + screen + "\nlog:\n" + Log + "\ndevice:\n" + DeviceLog);
                Run("wait 100");
            }
            return screen;
        }

        protected string WaitScreen(string text, int ms = 10000)
        {
            return WaitScreen(s => s.Contains(text), ms);
        }

        protected const string Tile1 = "> DSP 8x8 - 127.0.0.2";
        protected const string Tile2 = "> DSP 4x4 - 127.0.0.3";

        /// <summary>
        /// The whole label of the tile whose label ends with tail ("<n> name - ip").
        /// </summary>
        protected string Tile(string tail)
        {
            return System.Text.RegularExpressions.Regex.Match(Screen, "\"(<\\d+" + System.Text.RegularExpressions.Regex.Escape(tail) + ")\"").Groups[1].Value;
        }

        /// <summary>
        /// The search the app starts by itself has listed both devices and ended.
        /// </summary>
        protected string Searched()
        {
            return WaitScreen(s => s.Contains(Tile1) && s.Contains(Tile2) && !s.Contains("dialog"));
        }

        /// <summary>
        /// Taps Search and waits for the search to end.
        /// </summary>
        protected string Search()
        {
            Run("tap btnSearch");
            WaitScreen("dialog");
            return Searched();
        }

        protected static DataRow Row(string ip)
        {
            return CSysMess.ProjectDt.Select("ip='" + ip + "'")[0];
        }

        /// <summary>
        /// Opens device 1 (the 8-in model) from the device list and waits for its gain panel.
        /// </summary>
        protected DevMess OpenDevice1()
        {
            Searched();
            Run("tap \"" + Tile(Tile1) + "\"");
            WaitScreen("activity GainPannel");
            Run("wait 100");
            return CSysMess.CurMess;
        }

        /// <summary>
        /// What the device now holds for a parameter: the app's copy is spoiled, read again from the
        /// device through the library, and compared after the reply has restored it.
        /// </summary>
        protected static T OnDevice<T>(DataRow dr, DevParam param, Func<T> value, Action spoil)
        {
            T before = value();
            spoil();
            T spoiled = value();
            FrameBuild.BuildFrame(dr, param, CFunIndex.F_ReadData, false);
            DeviceProtocolTests.Until(() => !Equals(value(), spoiled));
            return value();
        }

        protected static float GainOnDevice(DataRow dr, ProGain g)
        {
            return OnDevice(dr, g, () => g.Gain.Value, () => g.Gain.Value = 999);
        }
    }
}
