using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace DevOperate
{
    /// <summary>
    /// Reads the frames devices send (see FrameBuild for the format), stores each reply's data in the
    /// DevMess of the row on that link and raises the events the app runs on; the events come on the
    /// link's own thread.
    /// </summary>
    public static class DataReceive
    {
        public delegate void NewEvents(string key, BaseMode bm, ProDevInf inf);
        public delegate void ReadNameEvents(string key, ProDevName devName);
        public delegate void KeyEvents(string key);
        public delegate void AckEvents(string key, uint err);

        /// <summary>
        /// A device that has no DevMess yet said what it is.
        /// </summary>
        public static event NewEvents AddDeviceEvents;
        public static event ReadNameEvents ReadNameEvent;
        public static event KeyEvents OnLineState;
        /// <summary>
        /// Raised once for every reply, after its data is stored.
        /// </summary>
        public static event AckEvents RecAckEvents;
        public static event KeyEvents DspVuEvents;

        /// <summary>
        /// Online tests sent since the device last answered anything.
        /// </summary>
        static Dictionary<string, int> _missed = new Dictionary<string, int>();
        const int MaxMissed = 3;
        /// <summary>
        /// Replies of all links are dealt with one at a time, as the project table takes one writer.
        /// </summary>
        static readonly object _dealing = new object();

        internal static void ReadLink(string ip, Stream stream)
        {
            byte[] head = new byte[8];
            try
            {
                while (ReadExact(stream, head, 0, 1))
                {
                    if (head[0] != FrameBuild.Head || !ReadExact(stream, head, 1, 7))
                        continue;
                    byte[] frame = new byte[9 + BitConverter.ToUInt16(head, 6)];
                    head.CopyTo(frame, 0);
                    if (!ReadExact(stream, frame, 8, frame.Length - 8))
                        return;
                    if (FrameBuild.Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
                        continue;
                    lock (_dealing)
                    {
                        foreach (string guid in GuidsOf(ip))
                        {
                            Deal(guid, frame);
                        }
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        static bool ReadExact(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = stream.Read(buffer, offset, count);
                if (n <= 0)
                    return false;
                offset += n;
                count -= n;
            }
            return true;
        }

        internal static string[] GuidsOf(string ip)
        {
            if (CSysMess.ProjectDt == null)
                return new string[0];
            return CSysMess.ProjectDt.Select("ip='" + ip.Replace("'", "''") + "'").Select(r => r["guid"].ToString()).ToArray();
        }

        internal static DataRow RowOf(string guid)
        {
            DataRow[] rows = CSysMess.ProjectDt == null ? new DataRow[0] : CSysMess.ProjectDt.Select("guid='" + guid.Replace("'", "''") + "'");
            return rows.Length == 0 ? null : rows[0];
        }

        internal static DevMess MessOf(string guid)
        {
            DataRow row = RowOf(guid);
            return row == null ? null : row["mess"] as DevMess;
        }

        static void Deal(string guid, byte[] frame)
        {
            CFunIndex fun = (CFunIndex)frame[1];
            uint err = frame[3];
            ushort index = BitConverter.ToUInt16(frame, 4);
            byte[] payload = frame.Skip(8).Take(frame.Length - 9).ToArray();
            DevMess dm = MessOf(guid);
            lock (_missed)
            {
                _missed[guid] = 0;
            }
            if (fun == CFunIndex.F_Broadcast)
            {
                ProDevInf inf = new ProDevInf();
                ObjHelper.RawDeserialize(payload, 0, inf);
                if (dm == null)
                    AddDeviceEvents?.Invoke(guid, new BaseMode(), inf);
                else
                    dm.DevInf = inf;
            }
            else if (dm != null && err == 0)
            {
                switch (fun)
                {
                    case CFunIndex.F_ReadData:
                        Store(guid, dm, index, payload);
                        break;
                    case CFunIndex.F_ReadHwVer:
                        ObjHelper.RawDeserialize(payload, 0, dm.HardwareVer);
                        break;
                    case CFunIndex.F_ReadFacPara:
                        ObjHelper.RawDeserialize(payload, 0, dm.FactoryName);
                        break;
                    case CFunIndex.F_ReadDevName:
                        ObjHelper.RawDeserialize(payload, 0, dm.DevName);
                        ReadNameEvent?.Invoke(guid, dm.DevName);
                        break;
                    case CFunIndex.F_ReadPreset2:
                        dm.PresetFlag = payload;
                        break;
                    case CFunIndex.F_PresetName:
                        uint no = BitConverter.ToUInt32(payload, 0);
                        if (no < dm.ArchiveNames.Length)
                            dm.ArchiveNames[no] = Encoding.UTF8.GetString(payload, 4, payload.Length - 4).TrimEnd('\0');
                        break;
                }
            }
            SetOnline(guid, dm, true, true);
            RecAckEvents?.Invoke(guid, err);
        }

        /// <summary>
        /// Fills the parameter of module index; a preset lock parameter goes to the slot its
        /// first byte names.
        /// </summary>
        static void Store(string guid, DevMess dm, ushort index, byte[] payload)
        {
            DevParam param = dm.FindParam(index);
            ProPresetLockParam lockParam = param as ProPresetLockParam;
            if (lockParam != null && payload.Length > 0 && payload[0] != lockParam.Preset.Index && payload[0] < dm.PresetLockParams.Length)
                param = dm.PresetLockParams[payload[0]];
            if (param == null)
                return;
            int offset = 0;
            foreach (var part in param.Parts)
            {
                offset = ObjHelper.RawDeserialize(payload, offset, part.GetValue(param));
                if (offset < 0)
                    break;
            }
            if (param is ProDspVu)
                DspVuEvents?.Invoke(guid);
            // The views show a channel by InputNames/OutputNames, so a name read from the device
            // goes there too.
            ProChanel_Name_Set name = param as ProChanel_Name_Set;
            if (name != null)
            {
                string key = dm.ChannelNames.First(c => c.Value == name).Key;
                Dictionary<string, string> names = dm.InputNames.ContainsKey(key) ? dm.InputNames : dm.OutputNames;
                if (names.ContainsKey(key))
                    names[key] = new string(name.Chanel_Name_Set.Name).TrimEnd('\0');
            }
        }

        internal static void SetOnline(string guid, DevMess dm, bool online, bool raise)
        {
            if (dm == null || dm.Online == online)
                return;
            dm.Online = online;
            if (raise)
                OnLineState?.Invoke(guid);
        }

        /// <summary>
        /// Counts one more online test of key; past MaxMissed unanswered ones the device is offline.
        /// </summary>
        internal static void CheckOnline(string key, DevMess dm)
        {
            if (dm == null || !dm.Online)
                return;
            int missed;
            lock (_missed)
            {
                _missed.TryGetValue(key, out missed);
                _missed[key] = ++missed;
            }
            if (missed > MaxMissed)
                SetOnline(key, dm, false, true);
        }
    }
}
