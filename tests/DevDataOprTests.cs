/*
 * Tests that DevDataOpr builds the full read queue for a device row, and that an archive taken
 * from a device's settings puts them back. Each test builds its row through Device, which
 * registers it in the shared CSysMess.ProjectDt. Dispose nulls that table so no row outlives its
 * test.
 */
using System.Data;
using DevOperate;
using TouchController.Helper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The read queue and the preset snapshots the scene job rests on.
    /// </summary>
    public class DevDataOprTests : IDisposable
    {
        public void Dispose()
        {
            CSysMess.ProjectDt = null;
        }

        /// <summary>
        /// Builds a project row for model proid from the asset tables, names it "g" plus the id,
        /// and adds it to the shared table. In PresetFlag only presets 1 and 3 are marked as
        /// present.
        /// </summary>
        static DataRow Device(uint proid)
        {
            DevHelper.InlitTable();
            var (md, def) = DeviceProtocolTests.Tables(proid);
            DataRow dr = CSysMess.ProjectDt.NewRow();
            dr["guid"] = "g" + proid;
            DevMess mess = DevHelper.InlitDevMess(md, def, dr);
            mess.PresetFlag = new byte[32];
            mess.PresetFlag[1] = mess.PresetFlag[3] = 1;
            dr["mess"] = mess;
            CSysMess.ProjectDt.Rows.Add(dr);
            return dr;
        }

        [Fact]
        public void ReadQueueCoversEveryParameterOfTheModel()
        {
            DataRow dr = Device(4097);
            DevMess mess = (DevMess)dr["mess"];
            // Preset index 3 with the last argument true: every queued frame carries 3 in Data[2],
            // and the queue opens with 32 F_PresetName frames.
            DataFrame[] q = DevDataOpr.GetDevParam(dr, CFunIndex.F_ReadData, 3, true).ToArray();
            Assert.Equal(3, mess.PresetIndex);
            Assert.All(q, f => Assert.Equal(3, f.Data[2]));
            Assert.Equal(32, q.TakeWhile(f => f.Fun == CFunIndex.F_PresetName).Count());
            // One read per channel name, gain, mixer and automix input, plus the fixed further
            // reads counted as 2 + 1 + 2.
            int reads = mess.ChannelNames.Count + mess.GainList.Count + mess.MixerList.Count + mess.AutoMixInList.Count + 2 + 1 + 2;
            Assert.Equal(reads, q.Count(f => f.Fun == CFunIndex.F_ReadData));
            // Beyond its first read, the preset lock parameter is read again for each flagged
            // preset, in order 1 then 3, with the preset number in Data[8].
            Assert.Equal(new[] { (byte)1, (byte)3 }, q.Where(f => f.Fun == CFunIndex.F_ReadData && f.Index == mess.PresetLockParam.DevModule.Index).Skip(1).Select(f => f.Data[8]));
            Assert.Equal(CFunIndex.F_SetFactoryPasswd, q[q.Length - 4].Fun);

            DataRow small = Device(4098);
            // Model 4098 with preset 0 and false: no preset name frames are queued, no AutoMixOut
            // is built, and the frames carry 0 in Data[2].
            DataFrame[] q2 = DevDataOpr.GetDevParam(small, CFunIndex.F_ReadData, 0, false).ToArray();
            Assert.DoesNotContain(q2, f => f.Fun == CFunIndex.F_PresetName);
            Assert.Null(((DevMess)small["mess"]).AutoMixOut);
            Assert.Equal(0, q2[0].Data[2]);
        }

        [Fact]
        public void ArchiveRestoresWhatWasTaken()
        {
            DataRow dr = Device(4097);
            DevMess mess = (DevMess)dr["mess"];
            mess.GainList["In2"].Gain.Value = -7;
            mess.GainList["Out1"].Gain.Mute = 1;
            mess.MixerList["In1-Out0"].Mixer.Mute = 0;
            mess.AutoMixInList["In0"].Mixer.Priority = 9;
            mess.G_Gain.Gain.Value = 40;
            // The snapshot is taken after these edits. The writes that follow change every
            // snapshotted value and the AutoMixOut slope, so the restore has something to undo.
            DevArchive arc = DevDataOpr.BuildArchive(dr);
            mess.GainList["In2"].Gain.Value = 3;
            mess.GainList["Out1"].Gain.Mute = 0;
            mess.MixerList["In1-Out0"].Mixer.Mute = 1;
            mess.AutoMixInList["In0"].Mixer.Priority = 1;
            mess.G_Gain.Gain.Value = 90;
            mess.AutoMixOut.Mixer.Slope = 4;
            DevDataOpr.TbCurrPreset(mess, arc);
            Assert.Equal(-7f, mess.GainList["In2"].Gain.Value);
            Assert.Equal(1, mess.GainList["Out1"].Gain.Mute);
            Assert.Equal(0, mess.MixerList["In1-Out0"].Mixer.Mute);
            Assert.Equal(9, mess.AutoMixInList["In0"].Mixer.Priority);
            Assert.Equal(40f, mess.G_Gain.Gain.Value);
            // The slope comes back as 2 from the archive, not the 4 written after it.
            Assert.Equal(2f, mess.AutoMixOut.Mixer.Slope);
            // Editing the archive after the restore must not reach the device state, so the
            // restore copies values rather than sharing objects.
            arc.InGainList[2].Gain.Value = 11;
            Assert.Equal(-7f, mess.GainList["In2"].Gain.Value);
            // A null archive must not throw.
            DevDataOpr.TbCurrPreset(mess, null);
        }
    }
}
