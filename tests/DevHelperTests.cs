/*
 * Tests for DevHelper's table setup, DevMess construction, naming helpers, value stepping and
 * logging, plus NetDev's parsing of network-module replies. SmallTables gives InlitDevMess a
 * hand-built module table and defaults table. NewRow wraps the result in a row registered in
 * CSysMess.ProjectDt, which Dispose nulls again. NetDevTests build raw reply frames byte by byte.
 * They check the fields NetDev reads from them and the frames it builds back.
 */
using System.Data;
using System.Text;
using DevOperate;
using Xunit;

namespace Tests
{
    public class DevHelperTests : IDisposable
    {
        public void Dispose()
        {
            CSysMess.ProjectDt = null;
        }

        /// <summary>
        /// A two-in, one-out device with a 2x1 matrix, a main gain and a preset lock.
        /// </summary>
        public static (DataTable, DataTable) SmallTables()
        {
            // Each module row maps a module type and channel to an mdindex, numbered from 1 in row
            // order. So In0 GAIN gets index 1, which InlitDevMessTakesModulesAndDefaults checks.
            DataTable md = new DataTable();
            foreach (string c in new[] { "proid", "module", "channel", "mdindex" })
                md.Columns.Add(c);
            ushort i = 1;
            foreach (string ch in new[] { "In0", "In1", "Out0" })
            {
                md.Rows.Add("1", "GAIN", ch, i++);
                md.Rows.Add("1", "CHANNEL_NAME_SET", ch, i++);
                md.Rows.Add("1", "VU", ch, i++);
            }
            md.Rows.Add("1", "MIXER", "In0-Out0", i++);
            md.Rows.Add("1", "MIXER", "In1-Out0", i++);
            md.Rows.Add("1", "G_GAIN", "Main", i++);
            md.Rows.Add("1", "Preset_Lock_Set", "Lock", i++);
            // Defaults are keyed by module and channel type (In, Out, In-Out or blank), so one row
            // covers every channel of that type. Inputs start at -6.5 dB unmuted, outputs at 0 dB
            // muted.
            DataTable def = new DataTable();
            foreach (string c in new[] { "proid", "module", "chntype", "parmname", "defvalue", "minvalue", "maxvalue" })
                def.Columns.Add(c);
            foreach (string t in new[] { "In", "Out" })
            {
                def.Rows.Add("1", "GAIN", t, "Mute", t == "In" ? "0" : "1", "0", "1");
                def.Rows.Add("1", "GAIN", t, "Phase", "0", "0", "1");
                def.Rows.Add("1", "GAIN", t, "Gain", t == "In" ? "-6.5" : "0", "-60", "15");
            }
            def.Rows.Add("1", "MIXER", "In-Out", "Gain", "-3", "-60", "0");
            // This Mute default holds a crosspoint name rather than a number. The test below
            // expects In0-Out0 to end up unmuted (0) and In1-Out0 muted (1).
            def.Rows.Add("1", "MIXER", "In-Out", "Mute", "In0-Out0", "0", "1");
            def.Rows.Add("1", "MIXER", "In-Out", "Phase", "0", "0", "1");
            def.Rows.Add("1", "G_GAIN", "", "Mute", "0", "0", "1");
            def.Rows.Add("1", "G_GAIN", "", "Phase", "0", "0", "1");
            def.Rows.Add("1", "G_GAIN", "", "Gain", "80", "0", "100");
            def.Rows.Add("1", "Preset_Lock_Set", "", "LockObject", "2", "0", "3");
            def.Rows.Add("1", "Preset_Lock_Set", "", "UnlockErrLevel", "1", "0", "3");
            return (md, def);
        }

        /// <summary>
        /// Creates the shared table only when it is missing, so several rows can coexist. xh 1 is
        /// the number GetDeviceShowName prints in angle brackets.
        /// </summary>
        public static DataRow NewRow(string guid)
        {
            if (CSysMess.ProjectDt == null)
                DevHelper.InlitTable();
            var (md, def) = SmallTables();
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = guid;
            dr["xh"] = 1;
            dr["mess"] = DevHelper.InlitDevMess(md, def, dr);
            CSysMess.ProjectDt.Rows.Add(dr);
            return dr;
        }

        [Fact]
        public void InlitTableBuildsProjectAndGroupTables()
        {
            DevHelper.InlitTable();
            Assert.Equal(typeof(DevMess), CSysMess.ProjectDt.Columns["mess"].DataType);
            Assert.Equal(typeof(NetDev), CSysMess.ProjectDt.Columns["NetDev"].DataType);
            Assert.Equal(typeof(LinkMode), CSysMess.GroupDt.Columns["linkmode"].DataType);
        }

        [Fact]
        public void InlitDevMessTakesModulesAndDefaults()
        {
            DataRow dr = NewRow("g");
            DevMess m = (DevMess)dr["mess"];
            Assert.Equal(2, m.InputNum);
            Assert.Equal(1, m.OutputNum);
            Assert.Equal(2, dr["inputnum"]);
            // InlitDevMess gives channels default names such as "In B" for input 1 and "Out 1" for
            // output 0. The channel-name structs hold the upper-cased text padded with NULs.
            Assert.Equal("In B", m.InputNames["In1"]);
            Assert.Equal("Out 1", m.OutputNames["Out0"]);
            Assert.Equal(-6.5f, m.GainList["In0"].Gain.Value);
            Assert.Equal(1, m.GainList["Out0"].Gain.Mute);
            Assert.Equal(1, m.GainList["In0"].DevModule.Index);
            Assert.Equal("IN B", new string(m.ChannelNames["In1"].Chanel_Name_Set.Name).TrimEnd('\0'));
            Assert.Equal("OUT 1", new string(m.ChannelNames["Out0"].Chanel_Name_Set.Name).TrimEnd('\0'));
            // VU levels start at -500 until the device reports.
            Assert.Equal(-500, m.DspVuList["Out0"].DspVu.Level);
            Assert.Equal(0, m.MixerList["In0-Out0"].Mixer.Mute);
            Assert.Equal(1, m.MixerList["In1-Out0"].Mixer.Mute);
            Assert.Equal(-3f, m.MixerList["In1-Out0"].Mixer.Gain);
            Assert.Equal(80f, m.G_Gain.Gain.Value);
            Assert.Null(m.AutoMixOut);
            // 32 archive slots and 32 preset lock entries. Each entry copies the LockObject
            // default and carries its own slot number as Preset.Index.
            Assert.Equal(32, m.Aarhive.Length);
            Assert.Equal(2, m.PresetLockParam.PresetLockParam.LockObject);
            Assert.Equal(31, m.PresetLockParams[31].Preset.Index);
            Assert.Equal(2, m.PresetLockParams[31].PresetLockParam.LockObject);
        }

        [Fact]
        public void InlitDevMessKeepsWhatItBuiltBeforeABadTable()
        {
            var (md, def) = SmallTables();
            // Adds a module row with no matching default rows. InlitDevMess still returns the
            // DevMess, with the gain list built but the archive array left null.
            md.Rows.Add("1", "AutoMix_Out_Set", "AutoOut", 99);
            DevHelper.InlitTable();
            DevMess m = DevHelper.InlitDevMess(md, def, CSysMess.ProjectDt.NewRow());
            Assert.NotNull(m.GainList);
            Assert.Null(m.Aarhive);
        }

        [Fact]
        public void CloneIsDeep()
        {
            DevMess m = (DevMess)NewRow("g")["mess"];
            // Clone must copy the nested objects and arrays: changing the copy's password char,
            // preset index or module index leaves the original as it was.
            var copy = (ProPresetLockParam)m.PresetLockParam.Clone();
            copy.PresetLockParam.LockPassword[0] = 'x';
            copy.Preset.Index = 9;
            copy.DevModule.Index = 77;
            Assert.Equal('\0', m.PresetLockParam.PresetLockParam.LockPassword[0]);
            Assert.Equal(0, m.PresetLockParam.Preset.Index);
            Assert.NotEqual(77, m.PresetLockParam.DevModule.Index);
        }

        [Fact]
        public void ShowNameUsesNetDevWhenThere()
        {
            DataRow dr = NewRow("g");
            dr["unit"] = "Model A";
            dr["devname"] = "Stage";
            // Without a NetDev the name is "<xh> unit - (no ip)". With one it uses devname and the
            // NetDev's IP.
            Assert.Equal("<1> Model A - (no ip)", DevHelper.GetDeviceShowName(dr));
            dr["NetDev"] = new NetDev { IP = "127.0.0.2" };
            Assert.Equal("<1> Stage - 127.0.0.2", DevHelper.GetDeviceShowName(dr));
            Assert.Equal("Stage", DevHelper.GetDeviceDevName(dr));
            dr["factoryname"] = "Maker";
            Assert.Equal("Maker", DevHelper.GetDeviceFactName(dr));
            dr.Table.AcceptChanges();
            // A row deleted after AcceptChanges has no current version; both name helpers return
            // "" instead of throwing.
            dr.Delete();
            Assert.Equal("", DevHelper.GetDeviceShowName(dr));
            Assert.Equal("", DevHelper.GetDeviceDevName(dr));
        }

        [Fact]
        public void ValidValueSkipsUnreachableSteps()
        {
            // Worked steps: 10 up returns 10 unchanged, while 104 up gives 106 and 104 down gives
            // 102.
            Assert.Equal(10f, DevHelper.GetValidValue(10, "+"));
            Assert.Equal(106f, DevHelper.GetValidValue(104, "+"));
            Assert.Equal(102f, DevHelper.GetValidValue(104, "-"));
        }

        [Fact]
        public void LogAppendsLines()
        {
            // Log appends lines to log_tc.txt under external storage, applying format arguments.
            // The file is deleted first so only these two lines are present.
            string path = Android.OS.Environment.ExternalStorageDirectory.Path + "/log_tc.txt";
            File.Delete(path);
            DevExtHelper.Log("{0}-{1}", "a", 1);
            DevExtHelper.Log("b");
            Assert.Equal(new[] { "a-1", "b" }, File.ReadAllLines(path));
        }
    }

    public class NetDevTests
    {
        static byte[] Mac = { 0x02, 0, 0, 0, 0, 0x11 };

        /// <summary>
        /// Returns a zero-filled reply of len bytes with head copied to its start, then lets fill
        /// write the body fields.
        /// </summary>
        static byte[] Named(byte[] head, int len, Action<byte[]> fill)
        {
            byte[] b = new byte[len];
            head.CopyTo(b, 0);
            fill(b);
            return b;
        }

        [Fact]
        public void RestoresEachReplySize()
        {
            var list = new Dictionary<string, NetDev>();
            // 36-byte reply, command 0x81: MAC at offset 4, IP at 10, name at 14. It carries no
            // gateway, so Gateway stays null. GetParaPackageFrame asks for parameters with command
            // 2 followed by the MAC.
            byte[] answer = Named(new byte[] { 0xFF, 1, 0x81, 0 }, 36, b => { Mac.CopyTo(b, 4); new byte[] { 127, 0, 0, 2 }.CopyTo(b, 10); Encoding.ASCII.GetBytes("Dev").CopyTo(b, 14); });
            NetDev dev = NetDev.RestoreNetDevInfo(list, answer, 36);
            Assert.Equal("02:00:00:00:00:11", dev.MAC);
            Assert.Equal("127.0.0.2", dev.IP);
            Assert.Null(dev.Gateway);
            Assert.Equal(new byte[] { 0xFF, 1, 2, 0, 2, 0, 0, 0, 0, 0x11 }, dev.GetParaPackageFrame());

            // 130-byte reply, command 0x82, for the same MAC. It updates the NetDev already in
            // list: IP, mask and gateway from offset 10. Bytes 0x89 0x13 read as port 5001, and
            // the name is at 25.
            byte[] para = Named(new byte[] { 0xFF, 1, 0x82, 0 }, 130, b => { Mac.CopyTo(b, 4); new byte[] { 127, 0, 0, 2, 255, 0, 0, 0, 127, 0, 0, 1, 0, 0x89, 0x13 }.CopyTo(b, 10); Encoding.ASCII.GetBytes("Desk").CopyTo(b, 25); });
            Assert.Same(dev, NetDev.RestoreNetDevInfo(list, para, 130));
            Assert.Single(list);
            Assert.Equal("255.0.0.0", dev.Mask);
            Assert.Equal("127.0.0.1", dev.Gateway);
            Assert.Equal(5001, dev.PortNo);
            Assert.Equal(NetDev.NetWorkType.TCP, dev.workType);
            Assert.Equal("Desk", dev.DevName);
            dev.DevName = "Hall";
            // The save frame uses command 3. It copies the 21 bytes after the header from the
            // received reply and writes the new name at offset 25.
            byte[] save = dev.GetSaveParaPackageFrame();
            Assert.Equal(new byte[] { 0xFF, 1, 3, 0 }, save.Take(4));
            Assert.Equal(para.Skip(4).Take(21), save.Skip(4).Take(21));
            Assert.Equal("Hall", Encoding.ASCII.GetString(save, 25, 4));

            // A 4-byte reply and an unknown command 0x99 both give null.
            Assert.Null(NetDev.RestoreNetDevInfo(list, new byte[] { 0xFF, 1, 0x83, 0 }, 4));
            Assert.Null(NetDev.RestoreNetDevInfo(list, Named(new byte[] { 0xFF, 1, 0x99, 0 }, 36, b => { }), 36));

            // A third reply form: a NetComm struct serialized to 285 bytes, which
            // RestoreNetDevInfo parses into dev2.netComm.
            NetComm rec = new NetComm { cmd = 0x84 };
            Encoding.ASCII.GetBytes("CH9121_CFG_FLAG").CopyTo(rec.flag, 0);
            new byte[] { 2, 0, 0, 0, 0, 0x22 }.CopyTo(rec.mac, 0);
            new byte[] { 127, 0, 0, 3 }.CopyTo(rec.ip, 0);
            rec.port = 5002;
            byte[] raw = ObjHelper.RawSerialize(rec);
            Assert.Equal(285, raw.Length);
            NetDev dev2 = NetDev.RestoreNetDevInfo(list, raw, 285);
            Assert.Equal("127.0.0.3", dev2.IP);
            Assert.Equal(5002, dev2.PortNo);
            Assert.Equal("02:00:00:00:00:22", dev2.netComm.macText);
            dev2.Mask = "255.255.255.0";
            dev2.Gateway = "127.0.0.1";
            // The save frame for this form keeps the 285-byte struct layout, with the changed mask
            // at offset 66.
            byte[] save2 = dev2.GetSaveParaPackageFrame();
            Assert.Equal(285, save2.Length);
            Assert.Equal(1, save2[16]);
            Assert.Equal(new byte[] { 255, 255, 255, 0 }, save2.Skip(66).Take(4));
        }
    }
}
