/*
 * Builds the empty project and group tables, formats names from project rows, and fills a DevMess
 * with each module's defaults. InlitDevMess finds the distinct names in the module column of mdDt
 * and sends each one to a private builder. Each builder selects its own rows by module name and
 * reads defaults from defVarDt by module, parmname and sometimes chntype. The first matching
 * default row holds the value in its defvalue column. Builders fill the one DevMess in turn, and
 * the GAIN builder also writes channel counts back into the caller's project row. GetValidValue is
 * a separate numeric helper that rounds a value to one reachable through a whole-number divisor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace DevOperate
{
    /// <summary>
    /// Static helpers that build the project and group tables and fill a DevMess with module
    /// defaults taken from the module table and the default-value table.
    /// </summary>
    public class DevHelper
    {
        /// <summary>
        /// new DateTime() has zero ticks, so this timestamp and the four below start at
        /// DateTime.MinValue until something assigns them.
        /// </summary>
        public static DateTime clickControlDate = new DateTime();

        public static DateTime frameBuildDate = new DateTime();

        public static DateTime writeDataDate = new DateTime();

        public static DateTime receiveDataDate = new DateTime();

        public static DateTime writeDataAfterDate = new DateTime();

        public static bool isWriteDB = false;                           //是否同步更新数据库

        /// <summary>
        /// 初始化DataTable
        /// </summary>
        public static void InlitTable()
        {
            //项目配置
            DataTable dt = new DataTable();
            // Each project row is one device; the DataTable, DevMess, list and NetDev columns hold
            // live object references rather than copies.
            dt.Columns.Add("guid", typeof(string));
            // Columns are typed, so a value stored in a row must convert to the column type or the
            // DataTable assignment throws, for example text in proid.
            dt.Columns.Add("proid", typeof(uint));
            dt.Columns.Add("cpuid", typeof(string));
            dt.Columns.Add("addr1", typeof(uint));
            dt.Columns.Add("addr", typeof(ushort));
            dt.Columns.Add("xh", typeof(int));
            dt.Columns.Add("devname", typeof(string));
            dt.Columns.Add("unit", typeof(string));
            dt.Columns.Add("dt", typeof(DataTable));
            dt.Columns.Add("defdt", typeof(DataTable));
            dt.Columns.Add("mess", typeof(DevMess));
            dt.Columns.Add("inputnum", typeof(int));
            dt.Columns.Add("outputnum", typeof(int));
            dt.Columns.Add("ingains", typeof(string));
            dt.Columns.Add("outgains", typeof(string));
            dt.Columns.Add("inputlist", typeof(List<string>));
            dt.Columns.Add("outputlist", typeof(List<string>));
            dt.Columns.Add("routelist", typeof(List<string>));
            dt.Columns.Add("eqshownum", typeof(List<int>));
            dt.Columns.Add("read", typeof(string));
            dt.Columns.Add("factoryname", typeof(string));
            dt.Columns.Add("ip", typeof(string));               //ip
            // Holds the network device object itself; GetDeviceShowName treats a missing NetDev as
            // a device with no IP.
            dt.Columns.Add("NetDev", typeof(NetDev));           //NetDevice 枚举类型
            dt.Columns.Add("PortType", typeof(int));            //PortType
            // The schema above fixes the column names that GetDeviceShowName and InlitDevMess
            // index by, so call this before rows are added or read.
            CSysMess.ProjectDt = dt;
            //组合
            DataTable groupDt = new DataTable();
            groupDt.Columns.Add("titleName", typeof(string));
            groupDt.Columns.Add("unit", typeof(string));
            groupDt.Columns.Add("mainDev", typeof(string));
            groupDt.Columns.Add("devProids", typeof(string));
            groupDt.Columns.Add("inlinkparas", typeof(string));
            groupDt.Columns.Add("outlinkparas", typeof(string));
            // Typed as LinkMode, so a group row stores the enum value and not its text.
            groupDt.Columns.Add("linkmode", typeof(LinkMode));
            groupDt.Columns.Add("asynMainDev", typeof(bool));
            CSysMess.GroupDt = groupDt;
        }

        /// <summary>
        /// 获取设备显示名称
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static string GetDeviceShowName(DataRow dr)
        {
            // Reading a field of a deleted row throws, so deleted rows give an empty string
            // instead.
            if (dr.RowState == DataRowState.Deleted) return "";
            // A DBNull in the NetDev column fails the as-cast and gives null, which picks the "(no
            // ip)" and unit branches below.
            NetDev netDev = dr["NetDev"] as NetDev;
            var factName = DataOpr.ToString(dr["factoryname"], "{0}", "");
            string unit = DataOpr.ToString(dr["unit"], "{0}", "");
            string ip = netDev == null ? "(no ip)" : netDev.IP;
            // With no NetDev the unit text is shown in place of devname, and a DBNull unit gives
            // an empty string.
            string name = (netDev == null) ? dr["unit"].ToString() : DataOpr.ToString(dr["devname"], "{0}", "");
            // With xh 3, no NetDev and unit "U1", the result is "<3> U1 - (no ip)"; with a NetDev,
            // devname and netDev.IP are used instead.
            return string.Format("<{0}> {1} - {2}", dr["xh"].ToString(), name, ip);
        }

        public static string GetDeviceDevName(DataRow dr)
        {
            if (dr.RowState == DataRowState.Deleted) return "";
            return DataOpr.ToString(dr["devname"], "{0}", "");
        }

        /// <summary>
        /// Returns only the factoryname text, and a deleted row gives an empty string, as in the
        /// other name readers.
        /// </summary>
        public static string GetDeviceFactName(DataRow dr)
        {
            if (dr.RowState == DataRowState.Deleted) return "";
            string factName = DataOpr.ToString(dr["factoryname"], "{0}", "");
            string unit = DataOpr.ToString(dr["unit"], "{0}", "");
            return factName;
        }

        /// <summary>
        /// 初始化模块
        /// </summary>
        /// <param name="mdDt"></param>
        /// <param name="defVarDt"></param>
        /// <returns></returns>
        public static DevMess InlitDevMess(DataTable mdDt, DataTable defVarDt, DataRow curRow)
        {
            // The DevMess is created before the try, so the caller gets an object even when a
            // builder throws. Fields set before the failure stay filled, and every later step,
            // including the archive arrays, is skipped.
            DevMess mess = new DevMess();
            try
            {
                // Module names are deduplicated so that each builder runs only once, even though
                // the table holds one row per channel.
                List<string> mdList = new List<string>();
                // A DBNull module gives "" through ToString and lands in the switch's default
                // case.
                foreach (DataRow mdRow in mdDt.Rows)
                {
                    // Names are kept in order of first appearance, so the builders run in table
                    // order, and a builder that throws stops all modules after it.
                    if (!mdList.Contains(mdRow["module"].ToString()))
                    {
                        mdList.Add(mdRow["module"].ToString());
                    }
                }
                foreach (string module in mdList)
                {
                    // Matching is exact and case-sensitive. Any other module name, CAMERA_CH_SET
                    // for example, falls to default and leaves the DevMess unchanged.
                    switch (module)
                    {
                        case "G_GAIN":
                            mess.G_Gain = InlitGGain(mdDt, defVarDt);
                            break;
                        // Also writes the channel counts back into curRow, so curRow must have the
                        // inputnum and outputnum columns.
                        case "GAIN":
                            int inputNum = 0, outputNum = 0;
                            // The two name dictionaries come from the DevMess itself and are
                            // filled in place by InlitGain, so they must already exist.
                            mess.GainList = InlitGain(mdDt, defVarDt, ref inputNum, ref outputNum, mess.InputNames, mess.OutputNames);
                            mess.InputNum = inputNum;
                            mess.OutputNum = outputNum;
                            // If curRow is null this throws after InputNum and OutputNum are set
                            // on mess, and the catch below ends the remaining modules.
                            curRow["inputnum"] = inputNum;
                            curRow["outputnum"] = outputNum;
                            break;
                        // The counts found here are thrown away; this case only sets ChannelNames
                        // and never changes the device's inputnum or outputnum.
                        case "CHANNEL_NAME_SET":
                            int inputnum = 0, outputnum = 0;
                            mess.ChannelNames = InlitChannelNames(mdDt, defVarDt, ref inputnum, ref outputnum, mess.InputNames, mess.OutputNames);
                            break;
                        case "MAIN_GAIN":
                            mess.MainGain = InlitMainGain(mdDt, defVarDt);
                            break;
                        case "VU":
                            mess.DspVuList = InlitVu(mdDt, defVarDt);
                            break;
                        case "MIXER":
                            mess.MixerList = InlitMixer(mdDt, defVarDt);
                            break;
                        case "AutoMix_Out_Set":
                            mess.AutoMixOut = InlitAutoMixOut(mdDt, defVarDt);
                            break;
                        case "AutoMix_In_Set":
                            mess.AutoMixInList = InlitAutoMixIn(mdDt, defVarDt);
                            break;
                        case "Preset_Lock_Set":
                            mess.PresetLockParam = InitPresetLockParam(mdDt, defVarDt);
                            break;
                        default:
                            break;
                    }
                }
                // There are always 32 archive slots, and after a Preset_Lock_Set module each slot
                // gets its own copy of the lock parameters with Preset.Index set from 0 to 31.
                DevArchive[] aarhive = new DevArchive[32];
                // Both arrays hold 32 entries, one per slot, and every entry keeps its default
                // value here.
                string[] archiveNames = new string[aarhive.Length];
                mess.Aarhive = aarhive;
                mess.ArchiveNames = archiveNames;
                // This array is created whether or not a lock module exists; with no
                // PresetLockParam its 32 entries stay at their default.
                mess.PresetLockParams = new ProPresetLockParam[aarhive.Length];
                if (mess.PresetLockParam != null)
                {
                    for (int i = 0; i < aarhive.Length; i++)
                    {
                        mess.PresetLockParams[i] = (ProPresetLockParam)mess.PresetLockParam.Clone();
                        // The cast to byte is exact because i runs from 0 to 31.
                        mess.PresetLockParams[i].Preset.Index = (byte)i;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is only written to the console and not rethrown, so callers cannot
                // tell a partial DevMess from a full one.
                Console.WriteLine(e.ToString());
            }

            return mess;
        }

        /// <summary>
        /// Keyed by the channel text, so a repeated channel in the module table throws on Add; each
        /// default list must have at least one row.
        /// </summary>
        private static Dictionary<string, ProAutoMix_In_Set> InlitAutoMixIn(DataTable mdDt, DataTable defVarDt)
        {
            Dictionary<string, ProAutoMix_In_Set> proAutoMix_In_Sets = new Dictionary<string, ProAutoMix_In_Set>();
            // With no AutoMix_In_Set rows the loop never runs, the default rows are never indexed,
            // and an empty dictionary is returned.
            DataRow[] rowArr = mdDt.Select("module='AutoMix_In_Set'");
            DataRow[] autoRow = defVarDt.Select("module='AutoMix_In_Set' and parmname='Auto'");
            DataRow[] muteRow = defVarDt.Select("module='AutoMix_In_Set' and parmname='Mute'");
            DataRow[] preGainRow = defVarDt.Select("module='AutoMix_In_Set' and parmname='Pre_Gain'");
            DataRow[] priorityRow = defVarDt.Select("module='AutoMix_In_Set' and parmname='Priority'");
            int i = 0;
            foreach (DataRow row in rowArr)
            {
                ProAutoMix_In_Set autoMixIn = new ProAutoMix_In_Set();
                // mdindex is parsed as text into ushort, so a value outside 0 to 65535 throws
                // OverflowException and non-numeric text throws FormatException.
                autoMixIn.DevModule.Index = Convert.ToUInt16(row["mdindex"].ToString());
                autoMixIn.Mixer.Mute = Convert.ToByte(muteRow[0]["defvalue"].ToString());
                autoMixIn.Mixer.Auto = Convert.ToByte(autoRow[0]["defvalue"].ToString());
                autoMixIn.Mixer.Priority = Convert.ToUInt16(priorityRow[0]["defvalue"].ToString());
                // Parsing goes through decimal with the invariant culture, so "-3.5" reads the
                // same under any device locale before it is narrowed to float.
                autoMixIn.Mixer.Pre_Gain = (float)(Convert.ToDecimal(preGainRow[0]["defvalue"].ToString(), CultureInfo.InvariantCulture));
                proAutoMix_In_Sets.Add(row["channel"].ToString(), autoMixIn);
                i++;
            }
            return proAutoMix_In_Sets;
        }


        /// <summary>
        /// Follows the InlitAutoMixIn pattern: one entry per CAMERA_CH_SET row, keyed by channel
        /// text, with every entry given the same first default row for each parameter.
        /// </summary>
        private static Dictionary<string, ProCameraChannelSet> InlitCameraChannelSet(DataTable mdDt, DataTable defVarDt)
        {
            Dictionary<string, ProCameraChannelSet> proCameraChInfoes = new Dictionary<string, ProCameraChannelSet>();
            DataRow[] channelRows = mdDt.Select("module='CAMERA_CH_SET'");
            DataRow[] protocolRows = defVarDt.Select("module='CAMERA_CH_SET' and parmname='Protocol'");
            DataRow[] priorityRows = defVarDt.Select("module='CAMERA_CH_SET' and parmname='Priority'");
            DataRow[] presetPositionRows = defVarDt.Select("module='CAMERA_CH_SET' and parmname='Preset_Position'");
            DataRow[] cameraAddrRows = defVarDt.Select("module='CAMERA_CH_SET' and parmname='Camera_Address'");
            int i = 0;
            foreach (DataRow row in channelRows)
            {
                ProCameraChannelSet channelSet = new ProCameraChannelSet();
                channelSet.DevModule.Index = Convert.ToUInt16(row["mdindex"].ToString());
                channelSet.CameraChannelSet.Priority = Convert.ToByte(priorityRows[0]["defvalue"].ToString());
                channelSet.CameraChannelSet.Protocol = Convert.ToByte(protocolRows[0]["defvalue"].ToString());
                channelSet.CameraChannelSet.Preset_Position = Convert.ToByte(presetPositionRows[0]["defvalue"].ToString());
                channelSet.CameraChannelSet.Camera_Address = Convert.ToByte(cameraAddrRows[0]["defvalue"].ToString());
                // A repeated channel text throws ArgumentException from Add, and the entries added
                // before it are lost along with the dictionary.
                proCameraChInfoes.Add(row["channel"].ToString(), channelSet);
                i++;
            }
            return proCameraChInfoes;
        }

        /// <summary>
        /// Returns null when there is no CAMERA_FUN_SET row. Otherwise only the first row's mdindex
        /// is used, and all five default rows must exist.
        /// </summary>
        private static ProCameraFunctionSet InlitCameraFunctionSet(DataTable mdDt, DataTable defVarDt)
        {
            ProCameraFunctionSet cameraFunctionSet;
            DataRow[] moduleRows = mdDt.Select("module='CAMERA_FUN_SET'");
            if (moduleRows.Length == 0)
            {
                return null;
            }
            else
            {
                cameraFunctionSet = new ProCameraFunctionSet();
                cameraFunctionSet.DevModule.Index = Convert.ToUInt16(moduleRows[0]["mdindex"].ToString());
            }
            DataRow[] thrdRows = defVarDt.Select("module='CAMERA_FUN_SET' AND parmname='Thrd'");
            // Thrd goes through invariant decimal to float, like the other fractional defaults.
            cameraFunctionSet.CameraFuncSet.Thrd = (float)(Convert.ToDecimal(thrdRows[0]["defvalue"].ToString(), CultureInfo.InvariantCulture));
            DataRow[] attackRow = defVarDt.Select("module='CAMERA_FUN_SET' AND parmname='Attack'");
            cameraFunctionSet.CameraFuncSet.Attack = Convert.ToUInt32(attackRow[0]["defvalue"].ToString());
            DataRow[] releaseRows = defVarDt.Select("module='CAMERA_FUN_SET' AND parmname='Release'");
            cameraFunctionSet.CameraFuncSet.Release = Convert.ToUInt32(releaseRows[0]["defvalue"].ToString());
            DataRow[] onOffRows = defVarDt.Select("module='CAMERA_FUN_SET' AND parmname='OnOff'");
            cameraFunctionSet.CameraFuncSet.OnOff = Convert.ToByte(onOffRows[0]["defvalue"].ToString());
            DataRow[] validChannelRows = defVarDt.Select("module='CAMERA_FUN_SET' AND parmname='Valid_Channel'");
            cameraFunctionSet.CameraFuncSet.Valid_Channel = Convert.ToByte(validChannelRows[0]["defvalue"].ToString());
            return cameraFunctionSet;
        }

        /// <summary>
        /// Returns null with no CAMERA_READ row; otherwise it takes the first row's index and two
        /// byte defaults.
        /// </summary>
        private static ProCameraStatusRead InlitCameraStatusRead(DataTable mdDt, DataTable defVarDt)
        {
            ProCameraStatusRead cameraStatusRead;
            DataRow[] moduleRows = mdDt.Select("module='CAMERA_READ'");
            if (moduleRows.Length == 0)
            {
                return null;
            }
            else
            {
                cameraStatusRead = new ProCameraStatusRead();
                cameraStatusRead.DevModule.Index = Convert.ToUInt16(moduleRows[0]["mdindex"].ToString());
            }
            DataRow[] aChannelRows = defVarDt.Select("module='CAMERA_READ' AND parmname='Act_Channel'");
            cameraStatusRead.CameraStatusRead.Act_Channel = Convert.ToByte(aChannelRows[0]["defvalue"].ToString());
            DataRow[] positionRows = defVarDt.Select("module='CAMERA_READ' AND parmname='Camera_Position'");
            cameraStatusRead.CameraStatusRead.Camera_Position = Convert.ToByte(positionRows[0]["defvalue"].ToString());
            return cameraStatusRead;
        }


        /// <summary>
        /// Indexes the first AutoMix_Out_Set row with no length check, so it depends on being
        /// called only when that module exists, as InlitDevMess does.
        /// </summary>
        private static ProAutoMix_Out_Set InlitAutoMixOut(DataTable mdDt, DataTable defVarDt)
        {
            DataRow[] moduleRows = mdDt.Select("module='AutoMix_Out_Set'");
            ProAutoMix_Out_Set autoMixOut = new ProAutoMix_Out_Set();
            autoMixOut.DevModule.Index = Convert.ToUInt16(moduleRows[0]["mdindex"].ToString());

            DataRow[] responseTimeRows = defVarDt.Select("module='AutoMix_Out_Set' AND parmname='Response_Time'");
            autoMixOut.Mixer.ResponseTime = Convert.ToUInt16(responseTimeRows[0]["defvalue"].ToString());
            DataRow[] outGainRows = defVarDt.Select("module='AutoMix_Out_Set' AND parmname='Out_Gain'");
            // Out_Gain and Slope are fractional and parsed with the invariant culture;
            // Response_Time is a whole-number ushort.
            autoMixOut.Mixer.Out_Gain = (float)(Convert.ToDecimal((outGainRows[0]["defvalue"].ToString()), CultureInfo.InvariantCulture));
            DataRow[] slopeRows = defVarDt.Select("module='AutoMix_Out_Set' AND parmname='Slope'");
            autoMixOut.Mixer.Slope = (float)(Convert.ToDecimal(slopeRows[0]["defvalue"].ToString(), CultureInfo.InvariantCulture));
            return autoMixOut;
        }

        /// <summary>
        /// Counts the channels whose name contains "In" or "Out" and adds default names; a channel
        /// that has neither is still read with the In defaults.
        /// </summary>
        private static Dictionary<string, ProGain> InlitGain(DataTable mdDt, DataTable defVarDt, ref int inputNum, ref int outputNum, Dictionary<string , string> inputNames , Dictionary<string , string> outputNames )
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            Dictionary<string, ProGain> proGains = new Dictionary<string, ProGain>();
            DataRow[] rowGains = mdDt.Select("module='GAIN'");
            List<string> strChar = new List<string>()
            {
                "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N","O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"
            };
            // Names are keyed by a running counter, not by the channel text. For rows In0, Out0,
            // In1, inputNames becomes {In0: "In A", In1: "In B"}, outputNames becomes {Out0: "Out
            // 1"}, and the counts end at 2 and 1.
            foreach (DataRow row in rowGains)
            {
                ProGain proGain = new ProGain();
                proGain.Gain = new Gain();
                string chnType = "In";
                // The In test comes first and is case-sensitive, so channel text holding both In
                // and Out counts as an input.
                if (row["channel"].ToString().Contains("In"))
                {
                    chnType = "In";
                    // Inputs are named with letters, so In0 gets "In A"; a 27th input runs past
                    // the list and throws.
                    inputNames.Add("In" + inputNum,"In "+strChar[inputNum]);
                    inputNum++;
                }
                else if (row["channel"].ToString().Contains("Out"))
                {
                    chnType = "Out";
                    // Outputs are numbered from one, so Out0 gets "Out 1".
                    outputNames.Add("Out" + outputNum, "Out " + (outputNum+1));
                    outputNum++;
                }
              
                // Every row gets the same first default row for its type, so all inputs share one
                // set of defaults and all outputs share another.
                proGain.DevModule.Index = Convert.ToUInt16(row["mdindex"].ToString());
                // Defaults are chosen by channel type, so both In and Out rows must exist in the
                // default table.
                string filterStr = "module='GAIN' and chntype='" + chnType + "'";
                DataRow[] muteRows = defVarDt.Select(filterStr + " and parmname='Mute'");
                proGain.Gain.Mute = Convert.ToByte(muteRows[0]["defvalue"].ToString());
                DataRow[] phaseRows = defVarDt.Select(filterStr + " and parmname='Phase'");
                proGain.Gain.Phase = Convert.ToByte(phaseRows[0]["defvalue"].ToString());
                DataRow[] gainRows = defVarDt.Select(filterStr + " and parmname='Gain'");
                proGain.Gain.Value = (float)(Convert.ToDecimal(gainRows[0]["defvalue"].ToString(), invariantCulture));
                // A repeated channel text throws here, after its name and count have already been
                // added.
                proGains.Add(row["channel"].ToString(), proGain);
            }
            return proGains;
        }

        /// <summary>
        /// When there are several G_GAIN rows, the last module index wins, and the defaults are the
        /// same for each row.
        /// </summary>
        private static ProGain InlitGGain(DataTable mdDt, DataTable defVarDt)
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            DataRow[] rowGains = mdDt.Select("module='G_GAIN'");
            ProGain proGain = new ProGain();
            proGain.Gain = new Gain();
            List<string> strChar = new List<string>()
            {
                "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N","O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"
            };
            // With no G_GAIN rows the loop never runs, and the returned ProGain keeps a new Gain
            // with default fields and a default module index.
            foreach (DataRow row in rowGains)
            {
                proGain.DevModule.Index = Convert.ToUInt16(row["mdindex"].ToString());
                // Unlike GAIN, the defaults are not filtered by chntype, so the first G_GAIN row
                // of each parmname is used.
                string filterStr = "module='G_GAIN'";
                DataRow[] muteRows = defVarDt.Select(filterStr + " and parmname='Mute'");
                proGain.Gain.Mute = Convert.ToByte(muteRows[0]["defvalue"].ToString());
                DataRow[] phaseRows = defVarDt.Select(filterStr + " and parmname='Phase'");
                proGain.Gain.Phase = Convert.ToByte(phaseRows[0]["defvalue"].ToString());
                DataRow[] gainRows = defVarDt.Select(filterStr + " and parmname='Gain'");
                proGain.Gain.Value = (float)(Convert.ToDecimal(gainRows[0]["defvalue"].ToString(), invariantCulture));
            }
            return proGain;
        }

        private static Dictionary<string, ProChanel_Name_Set> InlitChannelNames(DataTable mdDt, DataTable defVarDt, ref int inputnum, ref int outputnum, Dictionary<string, string> inputNames, Dictionary<string, string> outputNames)
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            Dictionary<string, ProChanel_Name_Set> proChanelNameSets = new Dictionary<string, ProChanel_Name_Set>();
            // Each CHANNEL_NAME_SET row becomes one entry keyed by its channel text, named from
            // the number at the end of the text.
            DataRow[] rowChannels = mdDt.Select("module='CHANNEL_NAME_SET'");
            // Both counters are reset here and never raised in this method.
            inputnum = outputnum = 0;
            List<string> strChar = new List<string>()
            {
                "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N","O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"
            };
            foreach (DataRow row in rowChannels)
            {
                string rowChannl = row["channel"].ToString();
                ProChanel_Name_Set proChanelNameSet = new ProChanel_Name_Set();
                // The digits that end the channel are its number, so "In12" gives 12, and a channel
                // that does not end in a digit throws.
                int channelNo = int.Parse(System.Text.RegularExpressions.Regex.Match(rowChannl, @"\d+$").Value);
                // Any channel without "In" goes to the OUT branch. For inputs, numbers above 25 go
                // past 'Z'; for example, 26 gives "IN [".
                if (row["channel"].ToString().Contains("In"))
                {
                    // Number 0 becomes "IN A" and outputs are numbered from one, so 0 becomes
                    // "OUT 1"; the text is padded with NUL characters to 8 chars.
                    proChanelNameSet.Chanel_Name_Set.Name = ("IN "+((char)(channelNo + 65))).PadRight(8, '\0').ToCharArray();
                   
                }
                else
                {
                    // Number 3 gives "OUT 4" followed by four NUL characters. PadRight never
                    // shortens, so a longer text such as "OUT 100000" keeps all 10 characters.
                    proChanelNameSet.Chanel_Name_Set.Name = ("OUT " + (channelNo + 1)).PadRight(8, '\0').ToCharArray();
                   
                }
                proChanelNameSet.DevModule.Index = Convert.ToUInt16(row["mdindex"].ToString());
                // A repeated channel text throws ArgumentException, which InlitDevMess catches.
                proChanelNameSets.Add(rowChannl, proChanelNameSet);
            }
            return proChanelNameSets;
        }

        /// <summary>
        /// 20log(100) + x*20log(10) = GAIN_VALUE + CONST_GAIN
        /// 与C#上位机大致保持一致
        /// </summary>
        /// <param name="value"></param>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static float GetValidValue(float value, string symbol)
        {
            // Each retry is compared with the value as passed in, not with the stepped value, so
            // stepping stops only once the round trip lands somewhere other than one away from the
            // start.
            float originalValue = value;
            float resultVal;
            while(true)         // 解决android错误
            {
                // A value of 0 divides to infinity before the cast, so callers should pass
                // positive values.
                uint x = (uint)Math.Round((20000 / (value * Math.Log(10))));
                // The result is the nearest whole number to 20000/(x·ln10) for a whole x. For
                // value 10, x is 869 and the result is 10; for 1000, x is 9 and the result is 965.
                resultVal = Convert.ToSingle(Math.Round(20000 / (x * Math.Log(10))));

                // The loop repeats only on a difference of exactly one. For 301 the first result
                // is 300, so "+" steps to 305, where x is 28 and 310 is returned; "-" steps to
                // 294, where x is 30 and 290 is returned.
                if (resultVal == originalValue - 1 || resultVal == originalValue + 1)
                {
                    // Any symbol other than "+" steps downward, and only the downward path has a
                    // stop, at zero.
                    if (symbol == "+")
                    {
                        value = value + 1;
                    }
                    else
                    {
                        value = value - 1;
                        // When stepping down, the loop stops once the value goes below zero and
                        // returns the last result.
                        if (value < 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // A result equal to the input, or more than one away, is returned at once.
                    // Values above about 17371 round x to 0 and give positive infinity here.
                    return resultVal;
                }
            }
            return resultVal;
        }

        private static ProGain InlitMainGain(DataTable mdDt, DataTable defVarDt)
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            DataRow[] rowGains = mdDt.Select("module='MAIN_GAIN'");
            // Gain is not created here, unlike InlitGain, so this relies on ProGain supplying one.
            ProGain proGain = new ProGain();
            string chnType = "In";

            // Only the first MAIN_GAIN row is read, so a second row's index is ignored.
            proGain.DevModule.Index = Convert.ToUInt16(rowGains[0]["mdindex"].ToString());
            // The chntype is fixed to In, so the default table needs In rows for MAIN_GAIN.
            string filterStr = "module='MAIN_GAIN' and chntype='" + chnType + "'";
            DataRow[] muteRows = defVarDt.Select(filterStr + " and parmname='Mute'");
            proGain.Gain.Mute = Convert.ToByte(muteRows[0]["defvalue"].ToString());
            DataRow[] phaseRows = defVarDt.Select(filterStr + " and parmname='Phase'");
            proGain.Gain.Phase = Convert.ToByte(phaseRows[0]["defvalue"].ToString());
            DataRow[] gainRows = defVarDt.Select(filterStr + " and parmname='Gain'");
            proGain.Gain.Value = (float)(Convert.ToDecimal(gainRows[0]["defvalue"].ToString(), invariantCulture));
            return proGain;
        }

        /// <summary>
        /// Builds one meter per VU row, keyed by channel text. No default rows are read, and a
        /// repeated channel text throws on Add.
        /// </summary>
        private static Dictionary<string, ProDspVu> InlitVu(DataTable mdDt, DataTable defVarDt)
        {
            Dictionary<string, ProDspVu> proDspVus = new Dictionary<string, ProDspVu>();
            DataRow[] dspVuRows = mdDt.Select("module='VU'");
            foreach (DataRow row in dspVuRows)
            {
                ProDspVu proDspVu = new ProDspVu();
                proDspVu.DevModule.Index = Convert.ToUInt16(row["mdindex"].ToString());
                // Meters start at -500 until real levels arrive.
                proDspVu.DspVu.Level = -500;
                proDspVus.Add(row["channel"].ToString(), proDspVu);
            }
            return proDspVus;
        }

        private static ProPresetLockParam InitPresetLockParam(DataTable mdDt, DataTable defVarDt)
        {
            ProPresetLockParam lockParam = new ProPresetLockParam();
            DataRow[] rowParams = mdDt.Select("module='Preset_Lock_Set'");
            // With no Preset_Lock_Set rows, an empty ProPresetLockParam is returned rather than
            // null.
            if (rowParams.Length != 0)
            {
                // Only the first Preset_Lock_Set row's index is used.
                lockParam.DevModule.Index = Convert.ToUInt16(rowParams[0]["mdindex"].ToString());
                DataRow[] lockObjRow = defVarDt.Select("module='Preset_Lock_Set' and parmname='LockObject'");
                // byte.Parse uses the current culture and throws on text outside 0 to 255.
                lockParam.PresetLockParam.LockObject = byte.Parse(lockObjRow[0]["defvalue"].ToString());
                DataRow[] unLockErrRow = defVarDt.Select("module='Preset_Lock_Set' and parmname='UnlockErrLevel'");
                lockParam.PresetLockParam.UnlockErrLevel = byte.Parse(unLockErrRow[0]["defvalue"].ToString());
                // The password starts as eight NUL characters.
                lockParam.PresetLockParam.LockPassword = new char[8];
            }
            return lockParam;
        }

        /// <summary>
        /// Builds one route per MIXER row, keyed by channel text. Every route gets the same gain
        /// and phase, and only its mute depends on the channel.
        /// </summary>
        public static Dictionary<string, ProMixer> InlitMixer(DataTable mdDt, DataTable defVarDt)
        {
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            Dictionary<string, ProMixer> proMixers = new Dictionary<string, ProMixer>();
            DataRow[] routeRows = mdDt.Select("module='MIXER'");
            // All three defaults come from rows with chntype In-Out, and the first row of each
            // parmname is used.
            string filterStr = "module='MIXER' and chntype='In-Out'";
            // No space comes before "and", so the filter depends on the quote ending the token.
            DataRow[] gainRows = defVarDt.Select(filterStr + "and parmname='Gain'");
            DataRow[] muteRows = defVarDt.Select(filterStr + "and parmname='Mute'");
            DataRow[] phaseRows = defVarDt.Select(filterStr + "and parmname='Phase'");
            foreach (DataRow row in routeRows)
            {
                ProMixer proRoute = new ProMixer();
                proRoute.DevModule.Index = Convert.ToUInt16(row["mdindex"].ToString());
                // The gain default is parsed once per route through invariant decimal, so every
                // route gets the same float.
                proRoute.Mixer.Gain = (float)(Convert.ToDecimal(gainRows[0]["defvalue"].ToString(), invariantCulture));
                // The Mute default is a comma list of channels; a listed channel gets 0x00 and any
                // other gets 0x01.
                if (Array.IndexOf<string>(muteRows[0]["defvalue"].ToString().Split(','), row["channel"].ToString()) >= 0)
                {
                    proRoute.Mixer.Mute = 0x00;
                }
                else
                {
                    proRoute.Mixer.Mute = 0x01;
                }
                // Phase is parsed with byte.Parse and must be whole-number text from 0 to 255.
                proRoute.Mixer.Phase = byte.Parse(phaseRows[0]["defvalue"].ToString());
                // A repeated channel text throws ArgumentException, which InlitDevMess catches,
                // ending the modules after MIXER.
                proMixers.Add(row["channel"].ToString(), proRoute);
            }
            return proMixers;
        }

    }
}
