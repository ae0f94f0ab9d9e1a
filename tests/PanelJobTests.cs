/*
 * Drives the app's gain, matrix and auto-mixer panels for the first opened device through scripted
 * user actions, then checks both the rendered screen text and the values that OnDevice returns.
 * Each test reads CSysMess.CurDevRow right after OpenDevice1 and passes that row to every OnDevice
 * check. Actions run in the order given in each User call, so later assertions depend on the state
 * left by earlier steps.
 */
using System.Data;
using DevOperate;
using Xunit;

namespace Tests
{
    public class PanelJobTests : AppTest
    {
        /// <summary>
        /// Shortcut for checking a mixer route's Mute through OnDevice, used by the matrix and
        /// auto-mixer checks.
        /// </summary>
        static byte MuteOnDevice(DataRow dr, ProMixer m)
        {
            return OnDevice(dr, m, () => m.Mixer.Mute, () => m.Mixer.Mute = 9);
        }

        [Fact]
        public void MainGainInPercentWithMute()
        {
            DevMess mess = OpenDevice1();
            DataRow dr = CSysMess.CurDevRow;
            // The test expects entering 50 and then tapping mute to show "50.0", read back a gain
            // of 50 and a Mute of 1.
            User("type gainMain/txtValue 50", "type gainMain/txtValue x", "tap gainMain/btnMute");
            Assert.Contains("id=txtValue \"50.0\"", Screen);
            Assert.Equal(50f, GainOnDevice(dr, mess.G_Gain));
            Assert.Equal(1, OnDevice(dr, mess.G_Gain, () => mess.G_Gain.Gain.Mute, () => mess.G_Gain.Gain.Mute = 9));
        }

        [Fact]
        public void MatrixSelectsTogglesAndResets()
        {
            DevMess mess = OpenDevice1();
            DataRow dr = CSysMess.CurDevRow;
            ProMixer m10 = mess.MixerList["In1-Out0"], m00 = mess.MixerList["In0-Out0"];
            // In this flow a single tap on the cell still renders it unchecked, and a second tap
            // checks it. The test asserts both states.
            User("tap btnMatrix", "tap #In1-Out0");
            string screen = Screen;
            Assert.Contains("id=ChannelText \"IN B - OUT 1\"", screen);
            Assert.Contains("#In1-Out0 \"\" unchecked", screen);
            User("tap #In1-Out0");
            Assert.Contains("#In1-Out0 \"\" checked", Screen);
            // The route was just shown as checked, and its Mute is expected to read 0. Checked
            // routes read 0 and cleared routes read 1 throughout this test.
            Assert.Equal(0, MuteOnDevice(dr, m10));
            User("type gainMatrix/ValueText -6", "type gainMatrix/ValueText x");
            Assert.Equal(-6f, OnDevice(dr, m10, () => m10.Mixer.Gain, () => m10.Mixer.Gain = 99));
            // The test expects dragging the seek bar to 3000 to read back a gain of -30.
            User("drag gainMatrix/SeekBar 3000");
            Assert.Equal(-30f, OnDevice(dr, m10, () => m10.Mixer.Gain, () => m10.Mixer.Gain = 99));

            // Clear unchecks the default In0-Out0 route, so its Mute reads 1, and it returns the
            // In1-Out0 gain set above to 0.
            User("tap BtnMatrixRouteClear");
            Assert.Contains("#In0-Out0 \"\" unchecked", Screen);
            Assert.Equal(1, MuteOnDevice(dr, m00));
            Assert.Equal(0f, OnDevice(dr, m10, () => m10.Mixer.Gain, () => m10.Mixer.Gain = 99));
            // Reset rechecks In0-Out0 and unchecks In1-Out0, so the two Mute values swap.
            User("tap BtnMatrixRouteReset");
            screen = Screen;
            Assert.Contains("#In0-Out0 \"\" checked", screen);
            Assert.Contains("#In1-Out0 \"\" unchecked", screen);
            Assert.Equal(0, MuteOnDevice(dr, m00));
            Assert.Equal(1, MuteOnDevice(dr, m10));
        }

        [Fact]
        public void AutoMixerReachesTheDevice()
        {
            DevMess mess = OpenDevice1();
            DataRow dr = CSysMess.CurDevRow;
            ProAutoMix_In_Set in0 = mess.AutoMixInList["In0"], in1 = mess.AutoMixInList["In1"];
            ProAutoMix_Out_Set output = mess.AutoMixOut;
            ProMixer route2 = mess.MixerList["In2-AutoMix-Out"];
            // Bypass on In0 is expected to leave Auto at 0, and dragging In1's slider to 300 is
            // expected to give priority 3.
            User("tap btnAuto", "type #In0/ValueText -10", "type #In0/ValueText x", "type #In0/PRText 8", "type #In0/PRText x", "tap #In0/btnMute", "tap #In0/btnBypass", "tap #In2-AutoMix-Out", "drag #In1/slPR 300");
            Assert.Equal(-10f, OnDevice(dr, in0, () => in0.Mixer.Pre_Gain, () => in0.Mixer.Pre_Gain = 99));
            Assert.Equal(8, OnDevice(dr, in0, () => in0.Mixer.Priority, () => in0.Mixer.Priority = 99));
            Assert.Equal(1, OnDevice(dr, in0, () => in0.Mixer.Mute, () => in0.Mixer.Mute = 9));
            Assert.Equal(0, OnDevice(dr, in0, () => in0.Mixer.Auto, () => in0.Mixer.Auto = 9));
            Assert.Equal(1, MuteOnDevice(dr, route2));
            Assert.Equal(3, OnDevice(dr, in1, () => in1.Mixer.Priority, () => in1.Mixer.Priority = 99));

            User("type AM_slider_auto_gain/txtValue -5", "type AM_slider_auto_gain/txtValue x", "type AM_slider_auto_time/txtValue 500", "type AM_slider_auto_ratio/txtValue 3");
            Assert.Equal(-5f, OnDevice(dr, output, () => output.Mixer.Out_Gain, () => output.Mixer.Out_Gain = 99));
            // ResponseTime and Slope are read straight from the model, without a call to OnDevice.
            Assert.Equal(500u, output.Mixer.ResponseTime);
            Assert.Equal(3f, output.Mixer.Slope);

            User("tap AM_btn_auto_excu");
            Assert.Equal(1, MuteOnDevice(dr, mess.MixerList["In0-AutoMix-Out"]));
            User("tap #In3-AutoMix-Out");
            Assert.Equal(1, MuteOnDevice(dr, mess.MixerList["In3-AutoMix-Out"]));

            User("tap AM_btn_reset_auto");
            Assert.Equal(0f, OnDevice(dr, in0, () => in0.Mixer.Pre_Gain, () => in0.Mixer.Pre_Gain = 99));
            // Priority is read from the model here, while the screen check below confirms that "5"
            // is displayed.
            Assert.Equal(5, in0.Mixer.Priority);
            Assert.Equal(100u, OnDevice(dr, output, () => output.Mixer.ResponseTime, () => output.Mixer.ResponseTime = 9));
            Assert.Equal(0, MuteOnDevice(dr, route2));
            Assert.Contains("id=PRText \"5\"", Screen);

            // After returning home and opening another tile, that device's GainPannel must not
            // offer the auto-mixer button.
            User("tap btnHome");
            Run("tap \"" + Tile(Tile2) + "\"");
            Assert.DoesNotContain("btnAuto", WaitScreen("activity GainPannel"));
        }
    }
}
