// Stand-in for the real DSP devices: their UDP discovery answers on 127.0.0.1 (packet layouts as
// described at the top of NetDev.cs, implemented here on its own). Port 1500 speaks the first
// protocol (FF 01 ..), port 50000 the second (285-byte "CH9121_CFG_FLAG" records); the app sends
// every packet to both, so each side silently ignores the other's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Device
{
    /// <summary>
    /// Binds one loopback UDP socket for each protocol port and runs a receive loop for each socket
    /// on the thread pool. The handler for that port parses each datagram. It returns null for a
    /// packet of the other protocol, an empty list when no device matches, or one reply per device,
    /// tagged with the device number for the log. A broadcast query gets an answer from every
    /// device registered on that port. Read and save requests pick one device by the MAC at offset
    /// 4 or 17, and a save overwrites that device's name and address fields under its Sync lock
    /// before replying. Stop disposes the sockets, which ends each loop through
    /// ObjectDisposedException or an aborted receive. If a port is already taken, Start disposes
    /// the sockets it has already bound before it throws.
    /// </summary>
    internal sealed class Discovery
    {
        public const int Port1 = 1500, Port2 = 50000;
        static readonly byte[] Flag = Encoding.ASCII.GetBytes("CH9121_CFG_FLAG\0");

        readonly List<DspDevice> devices;
        readonly Action<string> log;
        readonly List<Socket> sockets = new List<Socket>();

        public Discovery(List<DspDevice> devices, Action<string> log)
        {
            this.devices = devices;
            this.log = log;
        }

        public void Start()
        {
            foreach (int port in new[] { Port1, Port2 })
            {
                var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                try { s.Bind(new IPEndPoint(IPAddress.Loopback, port)); }
                catch (SocketException e)
                {
                    s.Dispose();
                    Stop();
                    throw new InvalidOperationException($"UDP 127.0.0.1:{port} is taken ({e.SocketErrorCode}); is another stand-in running?", e);
                }
                sockets.Add(s);
            }
            foreach (var s in sockets)
                Task.Run(() => Receive(s));
        }

        public void Stop()
        {
            foreach (var s in sockets)
                s.Dispose();
            sockets.Clear();
        }

        async Task Receive(Socket s)
        {
            int port = ((IPEndPoint)s.LocalEndPoint).Port;
            var buf = new byte[2048];
            while (true)
            {
                SocketReceiveFromResult r;
                try { r = await s.ReceiveFromAsync(buf, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0)); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.OperationAborted || e.SocketErrorCode == SocketError.Interrupted) { return; }
                catch (SocketException) { continue; }    // e.g. an ICMP error from an earlier send
                byte[] b = buf.Take(r.ReceivedBytes).ToArray();
                var answers = port == Port1 ? First(b) : Second(b);
                string what = answers == null ? "not this protocol, ignored"
                    : answers.Count == 0 ? "no device answers" : string.Join(", ", answers.Select(a => $"dev{a.Item1} answers {a.Item2.Length} bytes"));
                log($"udp {port} <- {b.Length} bytes from {r.RemoteEndPoint}: {what}");
                foreach (var a in answers ?? new List<Tuple<int, byte[]>>())
                {
                    try { s.SendTo(a.Item2, r.RemoteEndPoint); }
                    catch (SocketException e) { log($"udp {port}: send failed ({e.SocketErrorCode})"); }
                }
            }
        }

        static string IpText(byte[] b, int o) => new IPAddress(b.Skip(o).Take(4).ToArray()).ToString();

        static string Text(byte[] b, int o, int len) => Encoding.ASCII.GetString(b, o, len).TrimEnd('\0');

        static void Put(byte[] dst, int o, byte[] src, int len) => Array.Copy(src, 0, dst, o, Math.Min(len, src.Length));

        DspDevice ByMac(byte[] b, int o, int port)
        {
            return devices.FirstOrDefault(d => d.Info.DiscoveryPort == port && d.Mac.SequenceEqual(b.Skip(o).Take(6)));
        }

        /// <summary>Answers on port 1500, or null for a packet of another protocol.</summary>
        List<Tuple<int, byte[]>> First(byte[] b)
        {
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0x01)
                return null;
            var res = new List<Tuple<int, byte[]>>();
            if (b.Length == 4 && b[2] == 0x01 && b[3] == 0x02)
            {
                foreach (var d in devices.Where(x => x.Info.DiscoveryPort == Port1))
                    lock (d.Sync)
                    {
                        byte[] a = new byte[36];
                        Put(a, 0, new byte[] { 0xFF, 0x01, 0x81, 0x00 }, 4);
                        Put(a, 4, d.Mac, 6);
                        Put(a, 10, d.Ip, 4);
                        Put(a, 14, Encoding.ASCII.GetBytes(d.Name), 22);
                        res.Add(Tuple.Create(d.Info.Number, a));
                    }
                return res;
            }
            bool ask = b.Length == 10 && b[2] == 0x02 && b[3] == 0x00, save = b.Length == 130 && b[2] == 0x03 && b[3] == 0x00;
            if (!ask && !save)
                return null;
            var dev = ByMac(b, 4, Port1);
            if (dev == null)
                return res;
            lock (dev.Sync)
            {
                if (save)
                {
                    dev.Ip = b.Skip(10).Take(4).ToArray();
                    dev.Mask = b.Skip(14).Take(4).ToArray();
                    dev.Gateway = b.Skip(18).Take(4).ToArray();
                    dev.Name = Text(b, 25, 22);
                    log($"dev{dev.Info.Number}: saved name \"{dev.Name}\" ip {IpText(b, 10)} mask {IpText(b, 14)} gateway {IpText(b, 18)}");
                    res.Add(Tuple.Create(dev.Info.Number, new byte[] { 0xFF, 0x01, 0x83, 0x00 }));
                    return res;
                }
                byte[] a = new byte[130];
                Put(a, 0, new byte[] { 0xFF, 0x01, 0x82, 0x00 }, 4);
                Put(a, 4, dev.Mac, 6);
                Put(a, 10, dev.Ip, 4);
                Put(a, 14, dev.Mask, 4);
                Put(a, 18, dev.Gateway, 4);
                a[22] = 0;                                  // work type: TCP server
                Put(a, 23, BitConverter.GetBytes((ushort)dev.Info.TcpPort), 2);
                Put(a, 25, Encoding.ASCII.GetBytes(dev.Name), 22);
                res.Add(Tuple.Create(dev.Info.Number, a));
            }
            return res;
        }

        /// <summary>Answers on port 50000, or null for a packet of another protocol.</summary>
        List<Tuple<int, byte[]>> Second(byte[] b)
        {
            if (b.Length < 17 || !b.Take(16).SequenceEqual(Flag))
                return null;
            var res = new List<Tuple<int, byte[]>>();
            IEnumerable<DspDevice> targets;
            byte cmd;
            if (b.Length == 17 && b[16] == 0x04)
            {
                targets = devices.Where(x => x.Info.DiscoveryPort == Port2);
                cmd = 0x84;
            }
            else if ((b.Length == 24 && b[16] == 0x02) || (b.Length == 285 && b[16] == 0x01))
            {
                var d = ByMac(b, 17, Port2);
                targets = d == null ? new DspDevice[0] : new[] { d };
                cmd = (byte)(b[16] | 0x80);
            }
            else
                return null;
            foreach (var d in targets)
                lock (d.Sync)
                {
                    if (cmd == 0x81)
                    {
                        d.PcMac = b.Skip(24).Take(6).ToArray();
                        d.Name = Text(b, 30, 32);
                        d.Ip = b.Skip(62).Take(4).ToArray();
                        d.Mask = b.Skip(66).Take(4).ToArray();
                        d.Gateway = b.Skip(70).Take(4).ToArray();
                        log($"dev{d.Info.Number}: saved name \"{d.Name}\" ip {IpText(b, 62)} mask {IpText(b, 66)} gateway {IpText(b, 70)}");
                    }
                    // The record: flag 16, cmd 1, mac 6, reserved 1, pcmac 6, name 32, ip 4, mask 4,
                    // gateway 4, workType 1, port u16, rest 208.
                    byte[] a = new byte[285];
                    Put(a, 0, Flag, 16);
                    a[16] = cmd;
                    Put(a, 17, d.Mac, 6);
                    Put(a, 24, d.PcMac, 6);
                    Put(a, 30, Encoding.ASCII.GetBytes(d.Name), 32);
                    Put(a, 62, d.Ip, 4);
                    Put(a, 66, d.Mask, 4);
                    Put(a, 70, d.Gateway, 4);
                    a[74] = 0;                              // work type: TCP server
                    Put(a, 75, BitConverter.GetBytes((ushort)d.Info.TcpPort), 2);
                    res.Add(Tuple.Create(d.Info.Number, a));
                }
            return res;
        }
    }
}
