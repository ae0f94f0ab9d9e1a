using System.Collections.Generic;
using System.Data;

namespace DevOperate
{
    /// <summary>
    /// Everything the app knows of one device: its parameters by channel key, its presets and what
    /// it said of itself. A project row holds it in its "mess" column.
    /// </summary>
    public class DevMess
    {
        public Dictionary<string, string> InputNames = new Dictionary<string, string>();
        public Dictionary<string, string> OutputNames = new Dictionary<string, string>();
        public int InputNum;
        public int OutputNum;
        public Dictionary<string, ProGain> GainList;
        public ProGain G_Gain;
        public ProGain MainGain;
        public Dictionary<string, ProChanel_Name_Set> ChannelNames;
        public Dictionary<string, ProDspVu> DspVuList;
        public Dictionary<string, ProMixer> MixerList;
        public Dictionary<string, ProAutoMix_In_Set> AutoMixInList;
        public ProAutoMix_Out_Set AutoMixOut;
        public ProPresetLockParam PresetLockParam;
        public ProPresetLockParam[] PresetLockParams;
        public DevArchive[] Aarhive;
        public string[] ArchiveNames;
        public byte[] PresetFlag;
        public byte PresetIndex;
        public uint CurrentPreset;
        public bool Online;
        public BaseMode BaseMode;
        public ProDevInf DevInf = new ProDevInf();
        public ProHardwareVer HardwareVer = new ProHardwareVer();
        public ProFactoryName FactoryName = new ProFactoryName();
        public ProDevName DevName = new ProDevName();

        /// <summary>
        /// The parameter of module index, or null; preset lock parameters are found by the preset
        /// index in their own bytes, not here.
        /// </summary>
        internal DevParam FindParam(ushort index)
        {
            foreach (IEnumerable<DevParam> list in new IEnumerable<DevParam>[] { GainList?.Values, MixerList?.Values, ChannelNames?.Values, DspVuList?.Values, AutoMixInList?.Values, new DevParam[] { G_Gain, MainGain, AutoMixOut, PresetLockParam } })
            {
                if (list == null)
                    continue;
                foreach (DevParam p in list)
                {
                    if (p != null && p.DevModule.Index == index)
                        return p;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A snapshot of one preset's parameters, kept on the app's side.
    /// </summary>
    public class DevArchive
    {
        public byte PresetIndex;
        public ProChanel_Name_Set[] InChannelNameList;
        public ProChanel_Name_Set[] OutChannelNameList;
        public ProGain[] InGainList;
        public ProGain[] OutGainList;
        public ProAutoMix_In_Set[] AutoMixInList;
        public string[] MixerNameList;
        public ProGain G_Gain;
        public ProAutoMix_Out_Set AutoMixOut;
        public ProMixer[] MixerList;
        public ProPresetLockParam PresetLockParam;
    }

    /// <summary>
    /// The app's shared state: the shipped tables by product id, the project (one row per device)
    /// and the device now open.
    /// </summary>
    public static class CSysMess
    {
        public static DataTable ProjectDt;
        public static DataTable GroupDt;
        public static DataTable DevListDt;
        public static Dictionary<uint, DataTable> ModuleDt = new Dictionary<uint, DataTable>();
        public static Dictionary<uint, DataTable> DefValueDt = new Dictionary<uint, DataTable>();
        public static DataRow CurDevRow;
        public static DevMess CurMess
        {
            get { return CurDevRow == null ? null : CurDevRow["mess"] as DevMess; }
        }
        public static bool IsAddNew;
        public static bool IsEditAddr;
        public static bool Offline;
        public static bool IsConnecting;
    }
}
