using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DevOperate
{
    /// <summary>
    /// One frame waiting to go to a device (Key: the project row's guid).
    /// </summary>
    public class DataFrame
    {
        public string Key;
        public CFunIndex Fun;
        public ushort Index;
        public byte[] Data;
    }

    /*
     * The device protocol, over TCP to the device's address and port (NetDev.IP / PortNo).
     * All numbers are little-endian; structures are packed (no padding).
     *
     * A frame, the same both ways:
     *   offset size
     *   0      1    0xAA, start of frame
     *   1      1    function code (CFunIndex)
     *   2      1    preset index of a read: 0 = the current values, N = the values stored in preset N
     *   3      1    error code of a reply: 0 ok, 1 unknown function, module or empty preset; 0 in requests
     *   4      2    module index (DevModule.Index of the parameter), 0 when the function names its object
     *   6      2    payload length n
     *   8      n    payload
     *   8+n    1    checksum: low byte of the sum of bytes 1 .. 7+n
     * A frame whose start or checksum is wrong is skipped up to the next 0xAA.
     *
     * Functions (request payload -> reply payload; every request but F_Dormancy gets one reply,
     * with the same function code and module index):
     *   1  F_Broadcast       empty: every device answers; DevAddr1 u32 + DevAddr u16: only the device
     *                        with that address answers -> device info: ProId u32, CpuId u32,
     *                        DevAddr1 u32, DevAddr u16 (14 bytes)
     *   2  F_Dormancy        empty -> no reply (the device stops its pending answers)
     *   3  F_OnlineTest      empty -> empty
     *   4  F_ReadData        the parameter's value (ignored, but the preset index of a preset lock
     *                        parameter) -> the stored value of that module, from preset N when byte 2 is N
     *   5  F_WriteData       the new value -> empty; the device stores it as current
     *   6  F_ReadHwVer       16 bytes -> hardware version, 16 bytes ASCII, NUL padded
     *   7  F_ReadFacPara     16 bytes -> factory name, 16 bytes ASCII, NUL padded
     *   8  F_ReadDevName     16 bytes -> device name, 16 bytes ASCII, NUL padded
     *   9  F_ReadPreset      LoadNo u32 -> empty; preset LoadNo becomes current
     *   10 F_ReadPreset2     empty -> 32 bytes, one per preset slot: 1 holds a preset, 0 empty
     *   11 F_PresetName      PresetNo u32 -> PresetNo u32 + name 16 bytes UTF-8, NUL padded
     *   12 F_SetFactoryPasswd 16 bytes -> empty
     *
     * Parameter values by module (see the module table, Assets/xml/ModuleDtData.xml):
     *   GAIN, G_GAIN, MAIN_GAIN  Mute u8, Phase u8, Value f32 (dB)                  6 bytes
     *   MIXER                    Gain f32, Mute u8, Phase u8                       6 bytes
     *   AutoMix_In_Set           Mute u8, Auto u8, Priority u16, Pre_Gain f32      8 bytes
     *   AutoMix_Out_Set          ResponseTime u32, Out_Gain f32, Slope f32        12 bytes
     *   CHANNEL_NAME_SET         Name 8 bytes ASCII, NUL padded                     8 bytes
     *   VU (read only)           Level f32 (dB)                                    4 bytes
     *   Preset_Lock_Set          Preset u8, LockObject u8, UnlockErrLevel u8,
     *                            LockPassword 8 bytes                             11 bytes
     *                            (a read or write of it concerns preset slot Preset)
     * Mute is 1 for muted; a mixer crosspoint with Mute 0 passes its input to its output.
     */
    public static class FrameBuild
    {
        public const byte Head = 0xAA;

        /// <summary>
        /// The frame of fun for obj to the device of dr, or null when there is no object; with
        /// onlyBuild false it is also queued.
        /// </summary>
        public static DataFrame BuildFrame(DataRow dr, object obj, CFunIndex fun, bool onlyBuild = true)
        {
            if (obj == null)
                return null;
            DevMess dm = dr["mess"] as DevMess;
            DevParam param = obj as DevParam;
            byte[] payload;
            if (param != null)
                payload = param.Parts.SelectMany(f => ObjHelper.RawSerialize(f.GetValue(param))).ToArray();
            else
                payload = ObjHelper.RawSerialize(obj);
            DataFrame frame = Frame(dr["guid"].ToString(), fun, dm == null ? (byte)0 : dm.PresetIndex, param == null ? (ushort)0 : param.DevModule.Index, payload);
            if (!onlyBuild)
                EnqueueDevFrame(frame.Key, frame);
            return frame;
        }

        internal static DataFrame Frame(string key, CFunIndex fun, byte preset, ushort index, byte[] payload)
        {
            byte[] data = new byte[9 + payload.Length];
            data[0] = Head;
            data[1] = (byte)fun;
            data[2] = preset;
            BitConverter.GetBytes(index).CopyTo(data, 4);
            BitConverter.GetBytes((ushort)payload.Length).CopyTo(data, 6);
            payload.CopyTo(data, 8);
            data[data.Length - 1] = Checksum(data, data.Length - 1);
            return new DataFrame { Key = key, Fun = fun, Index = index, Data = data };
        }

        public static byte Checksum(byte[] data, int end)
        {
            int sum = 0;
            for (int i = 1; i < end; i++)
                sum += data[i];
            return (byte)sum;
        }

        /// <summary>
        /// Queues frame for the device of key; with unique, a write of the same parameter still
        /// waiting there takes the new bytes instead.
        /// </summary>
        public static void EnqueueDevFrame(string key, DataFrame frame, bool unique = true)
        {
            if (frame == null)
                return;
            lock (TcpSend.DevFrameList)
            {
                Queue<DataFrame> queue;
                if (!TcpSend.DevFrameList.TryGetValue(key, out queue))
                {
                    queue = new Queue<DataFrame>();
                    TcpSend.DevFrameList[key] = queue;
                }
                DataFrame waiting = unique && frame.Fun == CFunIndex.F_WriteData ? queue.FirstOrDefault(f => f.Fun == frame.Fun && f.Index == frame.Index) : null;
                if (waiting != null)
                    waiting.Data = frame.Data;
                else
                    queue.Enqueue(frame);
            }
        }

        /// <summary>
        /// Asks every device reached under key to say what it is.
        /// </summary>
        public static void Broadcast(string key, bool unique = true)
        {
            EnqueueDevFrame(key, Frame(key, CFunIndex.F_Broadcast, 0, 0, new byte[0]), unique);
        }

        /// <summary>
        /// Asks the device with the address addr1/addr on the link of dr to say what it is.
        /// </summary>
        public static void Broadcast(DataRow dr, uint addr1, ushort addr)
        {
            string key = dr["guid"].ToString();
            byte[] payload = BitConverter.GetBytes(addr1).Concat(BitConverter.GetBytes(addr)).ToArray();
            EnqueueDevFrame(key, Frame(key, CFunIndex.F_Broadcast, 0, 0, payload));
        }

        public static void Dormancy(string key)
        {
            EnqueueDevFrame(key, Frame(key, CFunIndex.F_Dormancy, 0, 0, new byte[0]));
        }

        /// <summary>
        /// The online test of the device of dr; a device that answered nothing for a while goes
        /// offline here.
        /// </summary>
        public static DataFrame OnlineTest(DataRow dr)
        {
            string key = dr["guid"].ToString();
            DataReceive.CheckOnline(key, dr["mess"] as DevMess);
            return Frame(key, CFunIndex.F_OnlineTest, 0, 0, new byte[0]);
        }

        /// <summary>
        /// Queues a write of the parameter obj's current value to the device of dr.
        /// </summary>
        public static void UpdateAm(DataRow dr, object obj, bool unique = true)
        {
            DataFrame frame = BuildFrame(dr, obj, CFunIndex.F_WriteData);
            if (frame != null)
                EnqueueDevFrame(frame.Key, frame, unique);
        }

        /// <summary>
        /// Queues a meter read of every channel of the device of dr.
        /// </summary>
        public static void BuildVuFrame(DataRow dr)
        {
            DevMess dm = dr["mess"] as DevMess;
            if (dm == null || dm.DspVuList == null)
                return;
            foreach (ProDspVu vu in dm.DspVuList.Values)
            {
                BuildFrame(dr, vu, CFunIndex.F_ReadData, false);
            }
        }
    }
}
