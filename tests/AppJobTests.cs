using System.Data;
using DevOperate;
using Xunit;

namespace Tests
{
    public class AppJobTests : AppTest
    {
        [Fact]
        public void StartShowsMainScreenWithVersion()
        {
            string screen = WaitScreen("activity MainActivity");
            Assert.Contains("DeviceList id=deviceList", screen);
            Assert.Contains("LanguageList id=languageList", screen);
            Assert.Contains("id=txtVersion \"Version: 1.0.0\"", screen);
            // Two rows must be in DevListDt, and the module table under key 4097 must hold more
            // rows than the one under 4098.
            Assert.Equal(2, CSysMess.DevListDt.Rows.Count);
            Assert.True(CSysMess.ModuleDt[4097].Rows.Count > CSysMess.ModuleDt[4098].Rows.Count);
        }

        [Fact]
        public void SearchListsBothDevicesOnline()
        {
            WaitScreen("dialog");
            string screen = Searched();
            // The leading space in " checked" keeps lines reading "unchecked" out of the count, so
            // exactly two online toggles must be on.
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("btnOnline") && l.Contains(" checked")));
            Assert.Equal(2, CSysMess.ProjectDt.Rows.Count);
            // A repeated search must add no rows and no duplicate tiles: ProjectDt stays at two
            // rows and Tile1 appears on a single line.
            screen = Search();
            Assert.Equal(2, CSysMess.ProjectDt.Rows.Count);
            Assert.Single(screen.Split('\n'), l => l.Contains(Tile1));
            Assert.Matches("<[12]" + Tile1, screen);
        }

        [Fact]
        public void NewDeviceAddsAnOfflineTile()
        {
            Searched();
            Run("tap btnNewDevice");
            Assert.Contains("\"DSP 4x4\"", Screen);
            Run("tap \"DSP 4x4\"");
            string screen = WaitScreen("<3> DSP 4x4 - (no ip)");
            // Reversing the lines, skipping up to the "<3>" tile and then one line more picks the
            // line just above that tile. That line must show an unchecked toggle, since the new
            // device has no address.
            Assert.Contains("unchecked", screen.Split('\n').Reverse().SkipWhile(l => !l.Contains("<3>")).Skip(1).First());
            Assert.Equal(3, CSysMess.ProjectDt.Rows.Count);
        }

        [Fact]
        public void RemoveDropsTileAndRow()
        {
            // The tile whose text comes earlier on the screen is the one the remove tap is
            // expected to drop. The one ProjectDt row left must have its ip inside the other
            // tile's text.
            string first = Searched().IndexOf(Tile1) < Screen.IndexOf(Tile2) ? Tile1 : Tile2;
            string second = first == Tile1 ? Tile2 : Tile1;
            Run("tap devList/btnRemoveDevice");
            string screen = Screen;
            Assert.DoesNotContain(first, screen);
            Assert.Contains(second, screen);
            DataRow left = Assert.Single(CSysMess.ProjectDt.Rows.Cast<DataRow>());
            Assert.Contains(left["ip"].ToString(), second);
        }
    
        [Fact]
        public void LanguageChangesLabelsAndStaysForTheNextStart()
        {
            Searched();
            Run("tap \"简体中文\"");
            string screen = Screen;
            Assert.Contains("id=btnSearch \"搜索\"", screen);
            Assert.Contains("id=txtVersion \"版本：1.0.0\"", screen);
            // The chosen language is written to config.xml, and the separate start below must read
            // it back.
            Assert.Contains("<Language>L001</Language>", File.ReadAllText(Path.Combine(Data, "files", "config.xml")));
            StopPhone();

            // A separate host process opens the same app and data folder. Closing its input ends
            // the command list after "wait 1500" and "screen", and ReadToEnd collects everything
            // it prints before WaitForExit.
            var host = new System.Diagnostics.ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"), AppDll, Data })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var p = System.Diagnostics.Process.Start(host))
            {
                p.StandardInput.WriteLine("wait 1500");
                p.StandardInput.WriteLine("screen");
                p.StandardInput.Close();
                string next = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Contains("id=btnSearch \"搜索\"", next);
                Assert.Contains("FileItem #L001 \"简体中文\" checked", next);
            }

            StartPhone();
            Searched();
            // Switching back to English must both relabel the screen and store L003 in config.xml.
            Run("tap \"English\"");
            Assert.Contains("id=txtVersion \"Version: 1.0.0\"", Screen);
            Assert.Contains("<Language>L003</Language>", File.ReadAllText(Path.Combine(Data, "files", "config.xml")));
        }

        [Fact]
        public void OnlineWatchFollowsTheLink()
        {
            Searched();
            // After waiting 4500 ms, both tiles must still show as online with no new search.
            Run("wait 4500");
            string screen = Screen;
            Assert.True(TileOnline(screen, Tile1) && TileOnline(screen, Tile2));

            OpenDevice1();
            Device.Command("unplug 1");
            WaitScreen("id=btnConnect \"Offline\" unchecked");
            Run("tap btnHome");
            screen = WaitScreen("activity MainActivity");
            Assert.False(TileOnline(screen, Tile1));
            Assert.True(TileOnline(screen, Tile2));

            // Once device 1 is plugged back in, a fresh search must show Tile1 online again.
            Device.Command("plug 1");
            Assert.True(TileOnline(Search(), Tile1));
        }

        [Fact]
        public void OpenReadsTheDeviceAndOfflineOpensDefaults()
        {
            Device.Command("save 2 Meeting");
            DevMess mess = OpenDevice1();
            string screen = Screen;
            Assert.Contains("id=txtChannel \"IN A\"", screen);
            Assert.Contains("id=txtDevName \"DSP 8x8\"", screen);
            Assert.Contains("F_ReadPreset2", DeviceLog);
            // The trailing space makes the index match exactly, so a log line reading idx=123
            // cannot satisfy an expected idx=12.
            Assert.Contains("F_ReadData idx=" + mess.MixerList["In7-Out7"].DevModule.Index + " ", DeviceLog);
            Assert.Equal(1, mess.PresetFlag[2]);
            Assert.Equal("Meeting", mess.ArchiveNames[2]);
            Assert.Equal("T", CSysMess.CurDevRow["read"]);

            Run("tap btnHome");
            WaitScreen("activity MainActivity");
            Run("tap btnNewDevice");
            Run("tap \"DSP 4x4\"");
            WaitScreen("<3> DSP 4x4 - (no ip)");
            Run("tap \"<3> DSP 4x4 - (no ip)\"");
            screen = WaitScreen("activity GainPannel");
            // The offline 4x4 device shows In D but no In E, which means four input channels, and
            // nothing is read from any device.
            Assert.Contains("id=txtChannel \"In D\"", screen);
            Assert.DoesNotContain("id=txtChannel \"In E\"", screen);
            Assert.Contains("id=btnConnect \"Offline\" unchecked", screen);
            Assert.False(TouchController.Helper.DevDataOpr.Inst.IsRead);
        }

        [Fact]
        public void FadersSwitchAndReachTheDevice()
        {
            DevMess mess = OpenDevice1();
            DataRow dr = CSysMess.CurDevRow;
            User("drag gainCh1/verticalSeekBar 3000", "type gainCh2/txtValue -12.5", "type gainCh2/txtValue abc", "type gainCh3/txtValue abc", "type gainCh4/txtValue 99", "tap gainCh5/btnMute");
            string screen = Screen;
            Assert.Contains("\"-12.5 dB\"", screen);
            Assert.Contains("\"12.0 dB\"", screen);
            // In2 and Out7 must take the typed values and In4's 99 must be held to 12 dB. The
            // "abc" entry typed after -12.5 must leave In2 at -12.5 dB.
            Assert.Equal(-30f, GainOnDevice(dr, mess.GainList["In1"]));
            Assert.Equal(-12.5f, GainOnDevice(dr, mess.GainList["In2"]));
            Assert.Equal(12f, GainOnDevice(dr, mess.GainList["In4"]));
            Assert.Equal(1, OnDevice(dr, mess.GainList["In5"], () => mess.GainList["In5"].Gain.Mute, () => mess.GainList["In5"].Gain.Mute = 7));

            Run("wait 500");
            // The fader controls are taken by reflection from the gainCh1, gainCh2 and gainCh5
            // properties of the current GainPannel activity.
            var faders = new[] { "gainCh1", "gainCh2", "gainCh5" }.Select(id => (TouchController.ui.GainSeekBar)typeof(TouchController.activity.GainPannel).GetProperty(id).GetValue(TouchController.activity.MyActivity.CurrentActivity)).ToArray();
            Assert.Equal(mess.DspVuList["In1"].DspVu.Level, -50f);
            Assert.True(faders[1].VU > faders[0].VU);
            Assert.Equal(0, faders[2].VU);

            Run("tap btnOut");
            screen = Screen;
            Assert.Contains("id=txtChannel \"OUT 8\"", screen);
            // The out page relabels the faders to outputs, and going back to the in page must
            // still show the -12.5 dB entered earlier.
            Assert.DoesNotContain("\"IN A\"", screen);
            User("type gainCh7/txtValue -3");
            Assert.Equal(-3f, GainOnDevice(dr, mess.GainList["Out7"]));
            Run("tap btnIn");
            Assert.Contains("\"-12.5 dB\"", Screen);
        }

        [Fact]
        public void FaderRangeOfHalfDecibelsIsDrawn()
        {
            Searched();
            // Raising maxvalue to 12.5 on every GAIN/Gain row under key 4097 before the device is
            // opened means a typed 99 must stop at 12.5 dB instead of 12.
            foreach (DataRow r in CSysMess.DefValueDt[4097].Select("module='GAIN' and parmname='Gain'"))
                r["maxvalue"] = "12.5";
            OpenDevice1();
            User("type gainCh0/txtValue 99");
            Assert.Contains("\"12.5 dB\"", Screen);
        }
    }
}
