/*
 * UI tests that drive the app through AppTest helpers: User runs scripted taps and typing, and
 * Screen and WaitScreen read the rendered UI. Device sends commands to the StandIn device, and
 * DeviceLog entries marked "dev1 <-" count frames sent to device 1. They cover loading scenes
 * online and offline, and saving network settings from the settings page. They also cover back
 * navigation, the public DevDataOpr calls that read all devices and reconnect, and
 * NetworkChangeReceiver's connectivity events.
 */
using System.Data;
using Android.Net;
using DevOperate;
using TouchController.Helper;
using Xunit;

namespace Tests
{
    public class MoreJobTests : AppTest
    {
        [Fact]
        public void ScenesLoadOnlineAndOffline()
        {
            DevMess mess = OpenDevice1();
            // The device saves -20 dB as preset 2, "Meeting". Then the UI moves to 5 dB and loads
            // preset 1, which shows 0.0 dB.
            User("type gainCh0/txtValue -20");
            Device.Command("save 2 Meeting");
            User("type gainCh0/txtValue 5", "tap btnScene", "tap \"1. Default\"", "tap btnLoad");
            WaitScreen(s => s.Contains("id=btnIn \"In\" checked") && !s.Contains("dialog"));
            Assert.Contains("\"0.0 dB\"", Screen);
            User("tap btnScene");
            Assert.Contains("\"2. Meeting\"", Screen);
            User("tap \"2. Meeting\"", "tap btnLoad");
            string screen = WaitScreen(s => s.Contains("id=btnIn \"In\" checked") && !s.Contains("dialog"));
            Assert.Contains("\"-20.0 dB\"", screen);
            Assert.Equal(2u, mess.CurrentPreset);
            // After loading Meeting, the UI, CurrentPreset and the gain read from the device all
            // agree on -20.
            Assert.Equal(-20f, GainOnDevice(CSysMess.CurDevRow, mess.GainList["In0"]));

            User("tap btnScene", "tap \"1. Default\"", "tap btnLoad");
            WaitScreen(s => s.Contains("\"0.0 dB\"") && !s.Contains("dialog"));
            Device.Command("unplug 1");
            WaitScreen("\"Offline\" unchecked");
            // Counts frames sent so far. Loading Meeting while offline must still update the UI
            // and CurrentPreset without sending anything.
            int sent = DeviceLog.Split("dev1 <-").Length;
            User("tap btnScene", "tap \"2. Meeting\"", "tap btnLoad", "tap btnIn");
            Assert.Contains("\"-20.0 dB\"", Screen);
            Assert.Equal(2u, mess.CurrentPreset);
            Assert.Equal(sent, DeviceLog.Split("dev1 <-").Length);
        }

        [Fact]
        public void SettingsSaveOnTheDevice()
        {
            OpenDevice1();
            User("tap btnSetting");
            string screen = Screen;
            Assert.Contains("id=tbxDevice \"DSP 8x8\"", screen);
            Assert.Contains("id=tbxIP \"127.0.0.2\"", screen);
            // Each save shows a "Saved" toast. Splitting the log into 3 parts means the second
            // save has shown it too.
            User("type tbxDevice Stage", "type tbxGateway 127.0.0.9", "tap btnOK");
            WaitScreen(s => Log.ToString().Contains("toast: Saved"), 3000);
            User("tap btnHome");
            Search();
            Run("tap \"" + Tile(Tile2) + "\"");
            WaitScreen("activity GainPannel");
            User("tap btnSetting");
            Assert.Contains("id=tbxIP \"127.0.0.3\"", Screen);
            User("type tbxDevice Hall", "tap btnOK");
            WaitScreen(s => Log.ToString().Split("toast: Saved").Length == 3, 3000);
            User("tap btnHome");
            Search();
            // After a rescan, both NetDevs report the saved names and gateway.
            NetDev dev1 = Row("127.0.0.2")["NetDev"] as NetDev, dev2 = Row("127.0.0.3")["NetDev"] as NetDev;
            Assert.Equal("Stage", dev1.DevName);
            Assert.Equal("127.0.0.9", dev1.Gateway);
            Assert.Equal("Hall", dev2.DevName);
        }

        [Fact]
        public void BackAndHomeNavigate()
        {
            OpenDevice1();
            // Back from the scene dialog and from settings both return to the gain layout.
            User("tap btnScene", "back");
            Assert.Contains("LinearLayout id=gainLayout", Screen);
            User("tap btnSetting", "back");
            string screen = Screen;
            Assert.Contains("LinearLayout id=gainLayout", screen);
            Assert.DoesNotContain("tbxIP", screen);
            User("back");
            Assert.Contains("activity MainActivity", Screen);
            // At the main screen the first back only shows a toast and the app keeps running. A
            // second back finishes MainActivity.
            User("back");
            Assert.Contains("toast: 再按一次退出程序", Log.ToString());
            Assert.True(Phone.IsRunning);
            Phone.Run("back");
            DeviceProtocolTests.Until(() => !Phone.IsRunning);
            Assert.Contains("finish: MainActivity", Log.ToString());
        }

        [Fact]
        public void PublicCallsReadAllAndReconnect()
        {
            Searched();
            // ReadAllDevData starts a read of every row. IsRead clears when it ends, and each
            // row's read column is then "T".
            Assert.True(DevDataOpr.Inst.ReadAllDevData());
            DeviceProtocolTests.Until(() => !DevDataOpr.Inst.IsRead);
            Assert.All(CSysMess.ProjectDt.Rows.Cast<DataRow>(), r => Assert.Equal("T", r["read"]));
            Assert.Contains("dev2 <- F_ReadData", DeviceLog);

            DataRow dr = Row("127.0.0.2");
            DevMess mess = (DevMess)dr["mess"];
            DataRow refreshed = null;
            Action<DataRow> done = r => refreshed = dr;
            DevDataOpr.Inst.Refrshed += done;
            try
            {
                Device.Command("unplug 1");
                DeviceProtocolTests.Until(() => !mess.Online);
                // Refresh on an unplugged device must not leave IsConnecting set. After plugging
                // back in, it reconnects and raises Refrshed, which the handler only records as
                // having fired.
                DevDataOpr.Inst.Refresh(dr, dr["NetDev"] as NetDev);
                Assert.False(CSysMess.IsConnecting);
                Device.Command("plug 1");
                DevDataOpr.Inst.Refresh(dr, dr["NetDev"] as NetDev);
                DeviceProtocolTests.Until(() => mess.Online && refreshed != null);
                Assert.False(CSysMess.IsConnecting);
                WaitScreen(s => TileOnline(s, Tile1));

                Device.Command("unplug 1");
                DeviceProtocolTests.Until(() => !mess.Online);
                // RefreshSingle behaves the same way for one device, without the Refrshed check.
                DevDataOpr.Inst.RefreshSingle(dr, dr["NetDev"] as NetDev);
                Assert.False(CSysMess.IsConnecting);
                Device.Command("plug 1");
                DevDataOpr.Inst.RefreshSingle(dr, dr["NetDev"] as NetDev);
                DeviceProtocolTests.Until(() => mess.Online);
                Assert.False(CSysMess.IsConnecting);
            }
            finally
            {
                DevDataOpr.Inst.Refrshed -= done;
            }
        }

        [Fact]
        public void NetworkChangeRaisesTheConnection()
        {
            var receiver = new NetworkChangeReceiver();
            var seen = new List<string>();
            receiver.UseWifi += () => seen.Add("wifi");
            receiver.UseMobile += () => seen.Add("mobile");
            receiver.NoNet += () => seen.Add("none");
            try
            {
                // Wifi, Mobile and no connection raise UseWifi, UseMobile and NoNet in that order.
                // The finally block puts Wifi back for later tests.
                foreach (ConnectivityType? c in new ConnectivityType?[] { ConnectivityType.Wifi, ConnectivityType.Mobile, null })
                {
                    ConnectivityManager.Connection = c;
                    receiver.OnReceive(Android.App.Application.Context, null);
                }
            }
            finally
            {
                ConnectivityManager.Connection = ConnectivityType.Wifi;
            }
            Assert.Equal(new[] { "wifi", "mobile", "none" }, seen);
        }
    }
}
