// Stand-in for the real DSP devices: one device, its stored parameters and presets, and its TCP
// side speaking the device protocol (frame layout as described at the top of FrameBuild.cs,
// implemented here on its own so a wrong byte on either side shows).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Device
{
    /// <summary>What a stand-in device is (no access to its parameters: check those through the protocol).</summary>
    public sealed class DeviceInfo
    {
        public int Number { get; internal set; }
        public uint ProId { get; internal set; }
        public uint CpuId { get; internal set; }
        public uint DevAddr1 { get; internal set; }
        public ushort DevAddr { get; internal set; }
        public string Address { get; internal set; }
        public int TcpPort { get; internal set; }
        public string Mac { get; internal set; }
        /// <summary>The UDP port of the discovery protocol it answers: 1500 or 50000.</summary>
        public int DiscoveryPort { get; internal set; }
    }

    internal sealed class DspDevice
    {
        public const int Slots = 32;
        const float Signal = -20f, Floor = -100f;
        static readonly string[] FunNames = { "?0", "F_Broadcast", "F_Dormancy", "F_OnlineTest", "F_ReadData",
            "F_WriteData", "F_ReadHwVer", "F_ReadFacPara", "F_ReadDevName", "F_ReadPreset", "F_ReadPreset2",
            "F_PresetName", "F_SetFactoryPasswd" };

        public readonly DeviceInfo Info;
        public readonly byte[] Mac;
        // Network settings as discovery reports them; a save packet changes them. The name is also
        // the device name of F_ReadDevName.
        public string Name;
        public byte[] Ip, Mask = { 255, 255, 255, 0 }, Gateway = { 127, 0, 0, 1 };
        public byte[] PcMac = new byte[6];
        public readonly object Sync = new object();

        readonly string hwVer = "V1.00", factory = "StandIn DSP", tag;
        readonly Action<string> log;
        readonly Dictionary<ushort, ParamDef> defs;
        Dictionary<ushort, byte[]> current;
        readonly Dictionary<ushort, byte[]>[] slots = new Dictionary<ushort, byte[]>[Slots];
        readonly string[] slotNames = new string[Slots];
        readonly byte[][] locks = new byte[Slots][];
        readonly ushort? lockIndex;
        TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();

        public DspDevice(DeviceInfo info, Model model, Action<string> log)
        {
            Info = info;
            tag = "dev" + info.Number;
            this.log = log;
            Mac = info.Mac.Split(':').Select(x => Convert.ToByte(x, 16)).ToArray();
            Ip = IPAddress.Parse(info.Address).GetAddressBytes();
            Name = model.Name;
            defs = model.Params.ToDictionary(p => p.Index);
            current = model.Params.Where(p => p.Start != null && p.Module != "Preset_Lock_Set")
                .ToDictionary(p => p.Index, p => (byte[])p.Start.Clone());
            var lockDef = model.Params.FirstOrDefault(p => p.Module == "Preset_Lock_Set");
            if (lockDef != null)
            {
                lockIndex = lockDef.Index;
                for (int i = 0; i < Slots; i++)
                    locks[i] = (byte[])lockDef.Start.Clone();
            }
            slots[1] = Copy(current);
            slotNames[1] = "Default";
        }

        static Dictionary<ushort, byte[]> Copy(Dictionary<ushort, byte[]> d)
        {
            return d.ToDictionary(kv => kv.Key, kv => (byte[])kv.Value.Clone());
        }

        static byte[] Text(string s, int len)
        {
            byte[] b = new byte[len];
            byte[] t = Encoding.ASCII.GetBytes(s ?? "");
            Array.Copy(t, b, Math.Min(len, t.Length));
            return b;
        }

        /// <summary>Stores the current parameters in preset slot n under name (the front panel's save).</summary>
        public string Save(int n, string name)
        {
            if (n < 1 || n >= Slots)
                return tag + ": slot must be 1.." + (Slots - 1) + " (preset index 0 means the current values)";
            lock (Sync)
            {
                slots[n] = Copy(current);
                slotNames[n] = name;
            }
            return tag + ": current parameters saved in preset " + n + " \"" + name + "\"";
        }

        // ---- TCP side ----

        public void Plug()
        {
            lock (clients)
            {
                if (listener != null)
                    return;
                var l = new TcpListener(IPAddress.Parse(Info.Address), Info.TcpPort);
                l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                try { l.Start(); }
                catch (SocketException e)
                {
                    throw new InvalidOperationException($"{tag}: cannot listen on {Info.Address}:{Info.TcpPort} ({e.SocketErrorCode})", e);
                }
                listener = l;
                Task.Run(() => AcceptLoop(l));
            }
        }

        /// <summary>Closes the listener and every open connection, as when the cable is pulled.</summary>
        public void Unplug()
        {
            lock (clients)
            {
                listener?.Stop();
                listener = null;
                foreach (var c in clients)
                {
                    try { c.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
                    c.Close();
                }
                clients.Clear();
            }
        }

        async Task AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient c;
                try { c = await l.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                lock (clients)
                {
                    if (listener != l) { c.Close(); return; }
                    clients.Add(c);
                }
                log($"{tag}: connection from {c.Client.RemoteEndPoint}");
                _ = Task.Run(() => Serve(c));
            }
        }

        async Task Serve(TcpClient c)
        {
            var buf = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                var stream = c.GetStream();
                while (true)
                {
                    int n = await stream.ReadAsync(chunk, 0, chunk.Length);
                    if (n <= 0)
                        break;
                    buf.AddRange(chunk.Take(n));
                    byte[] frame;
                    while ((frame = TakeFrame(buf)) != null)
                    {
                        byte[] reply = Handle(frame);
                        if (reply != null)
                            await stream.WriteAsync(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception) { }
            lock (clients)
                clients.Remove(c);
            c.Close();
            log($"{tag}: connection closed");
        }

        /// <summary>The next whole frame in buf, or null; bytes before a good frame are dropped.</summary>
        byte[] TakeFrame(List<byte> buf)
        {
            while (true)
            {
                int start = buf.IndexOf(0xAA);
                if (start != 0)
                {
                    int skip = start < 0 ? buf.Count : start;
                    if (skip > 0)
                        log($"{tag}: skipped {skip} bytes before a frame start");
                    buf.RemoveRange(0, skip);
                    if (start < 0)
                        return null;
                }
                if (buf.Count < 8)
                    return null;
                int len = buf[6] | buf[7] << 8;
                if (buf.Count < 9 + len)
                    return null;
                byte sum = 0;
                for (int i = 1; i < 8 + len; i++)
                    sum += buf[i];
                if (sum == buf[8 + len])
                {
                    byte[] f = buf.GetRange(0, 9 + len).ToArray();
                    buf.RemoveRange(0, 9 + len);
                    return f;
                }
                log($"{tag}: bad checksum, skipping to the next 0xAA");
                buf.RemoveAt(0);
            }
        }

        static byte[] Frame(byte fun, byte preset, byte err, ushort index, byte[] payload)
        {
            byte[] f = new byte[9 + payload.Length];
            f[0] = 0xAA;
            f[1] = fun;
            f[2] = preset;
            f[3] = err;
            f[4] = (byte)index;
            f[5] = (byte)(index >> 8);
            f[6] = (byte)payload.Length;
            f[7] = (byte)(payload.Length >> 8);
            payload.CopyTo(f, 8);
            byte sum = 0;
            for (int i = 1; i < f.Length - 1; i++)
                sum += f[i];
            f[f.Length - 1] = sum;
            return f;
        }

        /// <summary>The reply to one frame (null for none), after logging it.</summary>
        byte[] Handle(byte[] f)
        {
            byte fun = f[1], preset = f[2];
            ushort index = (ushort)(f[4] | f[5] << 8);
            byte[] p = f.Skip(8).Take(f.Length - 9).ToArray();
            byte err = 0;
            byte[] answer;
            string note = "";
            lock (Sync)
            {
                switch (fun)
                {
                    case 1: // F_Broadcast: empty, or DevAddr1 u32 + DevAddr u16 of the one device to answer
                        if (p.Length >= 6 && (BitConverter.ToUInt32(p, 0) != Info.DevAddr1 || BitConverter.ToUInt16(p, 4) != Info.DevAddr))
                        {
                            answer = null;
                            note = " (other address)";
                            break;
                        }
                        answer = BitConverter.GetBytes(Info.ProId).Concat(BitConverter.GetBytes(Info.CpuId))
                            .Concat(BitConverter.GetBytes(Info.DevAddr1)).Concat(BitConverter.GetBytes(Info.DevAddr)).ToArray();
                        break;
                    case 2: // F_Dormancy: no reply
                        answer = null;
                        break;
                    case 3: // F_OnlineTest
                    case 12: // F_SetFactoryPasswd
                        answer = new byte[0];
                        break;
                    case 4:
                        answer = Read(index, preset, p, ref note);
                        break;
                    case 5:
                        answer = Write(index, p, ref note) ? new byte[0] : null;
                        break;
                    case 6: answer = Text(hwVer, 16); break;
                    case 7: answer = Text(factory, 16); break;
                    case 8: answer = Text(Name, 16); break;
                    case 9: // F_ReadPreset: LoadNo u32 becomes current
                        uint no = p.Length >= 4 ? BitConverter.ToUInt32(p, 0) : uint.MaxValue;
                        answer = no < Slots && slots[no] != null ? new byte[0] : null;
                        if (answer != null)
                        {
                            current = Copy(slots[no]);
                            note = $" (preset {no} loaded)";
                        }
                        break;
                    case 10: // F_ReadPreset2: one flag per slot
                        answer = slots.Select(s => (byte)(s == null ? 0 : 1)).ToArray();
                        break;
                    case 11: // F_PresetName: PresetNo u32 -> PresetNo u32 + name 16 bytes UTF-8
                        uint pn = p.Length >= 4 ? BitConverter.ToUInt32(p, 0) : uint.MaxValue;
                        answer = null;
                        if (pn < Slots)
                        {
                            byte[] name = new byte[16];
                            byte[] t = Encoding.UTF8.GetBytes(slotNames[pn] ?? "");
                            Array.Copy(t, name, Math.Min(16, t.Length));
                            answer = BitConverter.GetBytes(pn).Concat(name).ToArray();
                        }
                        break;
                    default:
                        answer = null;
                        break;
                }
            }
            bool silent = fun == 2 || (fun == 1 && note != "");
            if (answer == null && !silent)
            {
                err = 1;
                answer = new byte[0];
            }
            string fn = fun < FunNames.Length ? FunNames[fun] : "F_" + fun;
            log($"{tag} <- {fn} idx={index}{(preset != 0 ? " preset=" + preset : "")} len={p.Length}" +
                (answer == null ? " -> no reply" : $" -> err={err} len={answer.Length}") + note);
            return answer == null ? null : Frame(fun, preset, err, index, answer);
        }

        byte[] Read(ushort index, byte preset, byte[] p, ref string note)
        {
            ParamDef d;
            if (!defs.TryGetValue(index, out d))
                return null;
            if (index == lockIndex)
            {
                // The slot is in the value's own first byte, not in the frame's preset index.
                int slot = p.Length > 0 ? p[0] : 0;
                return slot < Slots ? new[] { (byte)slot }.Concat(locks[slot]).ToArray() : null;
            }
            if (d.Module == "VU")
                return BitConverter.GetBytes(Level(d.Channel));
            if (preset == 0)
                return (byte[])current[index].Clone();
            if (preset >= Slots || slots[preset] == null)
                return null;
            note = $" (from preset {preset})";
            return (byte[])slots[preset][index].Clone();
        }

        bool Write(ushort index, byte[] p, ref string note)
        {
            ParamDef d;
            if (!defs.TryGetValue(index, out d) || d.Module == "VU" || p.Length != ModelTables.Size(d.Module))
                return false;
            if (index == lockIndex)
            {
                if (p[0] >= Slots)
                    return false;
                locks[p[0]] = p.Skip(1).ToArray();
                note = $" (lock of preset {p[0]})";
                return true;
            }
            current[index] = (byte[])p.Clone();
            note = " " + d.Module + " " + d.Channel;
            return true;
        }

        /// <summary>The meter of a channel: a fixed signal plus the channel's gain, the floor when muted.</summary>
        float Level(string channel)
        {
            // The meter is computed, not measured. It is a fixed -20 dB signal plus the stored
            // gain of the channel's GAIN row: a gain of 6 reads -14, a gain of -90 is held at the
            // -100 floor, and a muted channel reads -100. A channel with no GAIN row always reads
            // -20. A real unit's meter follows the audio actually arriving at the channel.
            var g = defs.Values.FirstOrDefault(x => x.Module == "GAIN" && x.Channel == channel);
            if (g == null)
                return Signal;
            byte[] v = current[g.Index];
            return v[0] != 0 ? Floor : Math.Max(Floor, Signal + BitConverter.ToSingle(v, 2));
        }
    }
}
