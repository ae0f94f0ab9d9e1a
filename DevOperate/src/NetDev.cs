using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace DevOperate
{
    /*
     * Network discovery (UDP; see ScanNetWorkDev). Addresses are 4 bytes a.b.c.d, MACs 6 bytes,
     * ports u16 little-endian, names ASCII NUL padded.
     *
     * First protocol, probes to port 1500, answers to the sender's port (11022):
     *   probe          4 bytes   FF 01 01 02
     *   answer        36 bytes   FF 01 81 00, MAC, IP, name 22
     *   ask parameters 10 bytes  FF 01 02 00, MAC (GetParaPackageFrame; only that device answers)
     *   parameters   130 bytes   FF 01 82 00, MAC, IP, mask, gateway, work type u8, port u16, name 22,
     *                            83 bytes 0
     *   save         130 bytes   FF 01 03 00, then as the parameters (GetSaveParaPackageFrame)
     *   saved          4 bytes   FF 01 83 00
     * Second protocol, probes to port 50000, answers to the sender's port (60000): every packet but
     * the probes is a 285-byte NetComm record.
     *   probe         17 bytes   "CH9121_CFG_FLAG", 0, 04
     *   answer       285 bytes   record with cmd 84
     *   ask parameters 24 bytes  the record's first 24 bytes with cmd 02 (only that MAC answers)
     *   parameters   285 bytes   record with cmd 82
     *   save         285 bytes   record with cmd 01 (GetSaveParaPackageFrame)
     *   saved        285 bytes   record with cmd 81
     * Work type 0 is a TCP server at IP:port (the device protocol of FrameBuild).
     */
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class NetComm
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] flag = new byte[16];
        public byte cmd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] mac = new byte[6];
        public byte reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] pcmac = new byte[6];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] name = new byte[32];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] ip = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] mask = new byte[4];
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] gateway = new byte[4];
        public byte workType;
        public ushort port;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 208)]
        public byte[] rest = new byte[208];

        public string macText
        {
            get { return NetDev.MacText(mac, 0); }
        }
    }

    public class NetDev
    {
        public enum NetWorkType : byte
        {
            TCP = 0,
        }

        public string IP;
        public string MAC;
        public string Mask;
        public string Gateway;
        public string DevName;
        public ushort PortNo;
        public NetWorkType workType;
        public NetComm netComm;

        internal static string MacText(byte[] b, int offset)
        {
            return string.Join(":", b.Skip(offset).Take(6).Select(x => x.ToString("X2")));
        }

        static string Text(byte[] b, int offset, int len)
        {
            return Encoding.ASCII.GetString(b, offset, len).TrimEnd('\0');
        }

        static void PutText(string s, byte[] b, int offset, int len)
        {
            Array.Clear(b, offset, len);
            byte[] t = Encoding.ASCII.GetBytes(s ?? "");
            Array.Copy(t, 0, b, offset, Math.Min(t.Length, len));
        }

        static void PutIP(string s, byte[] b, int offset)
        {
            IPAddress.Parse(s).GetAddressBytes().CopyTo(b, offset);
        }

        /// <summary>
        /// Reads a discovery reply into the device of its MAC in list (added when new) and returns
        /// that device, or null for a reply that names no device.
        /// </summary>
        public static NetDev RestoreNetDevInfo(Dictionary<string, NetDev> list, byte[] buffer, int len)
        {
            NetDev dev;
            if (len == 285)
            {
                NetComm comm = new NetComm();
                ObjHelper.RawDeserialize(buffer, 0, comm);
                dev = Find(list, comm.macText);
                dev.netComm = comm;
                dev.DevName = Text(comm.name, 0, comm.name.Length);
                dev.IP = new IPAddress(comm.ip).ToString();
                dev.Mask = new IPAddress(comm.mask).ToString();
                dev.Gateway = new IPAddress(comm.gateway).ToString();
                dev.workType = (NetWorkType)comm.workType;
                dev.PortNo = comm.port;
                return dev;
            }
            if (len < 36 || buffer[0] != 0xFF || buffer[1] != 0x01)
                return null;
            if (len == 36 && buffer[2] == 0x81)
            {
                dev = Find(list, MacText(buffer, 4));
                dev.IP = new IPAddress(buffer.Skip(10).Take(4).ToArray()).ToString();
                dev.DevName = Text(buffer, 14, 22);
                return dev;
            }
            if (len == 130 && buffer[2] == 0x82)
            {
                dev = Find(list, MacText(buffer, 4));
                dev.IP = new IPAddress(buffer.Skip(10).Take(4).ToArray()).ToString();
                dev.Mask = new IPAddress(buffer.Skip(14).Take(4).ToArray()).ToString();
                dev.Gateway = new IPAddress(buffer.Skip(18).Take(4).ToArray()).ToString();
                dev.workType = (NetWorkType)buffer[22];
                dev.PortNo = BitConverter.ToUInt16(buffer, 23);
                dev.DevName = Text(buffer, 25, 22);
                return dev;
            }
            return null;
        }

        static NetDev Find(Dictionary<string, NetDev> list, string mac)
        {
            NetDev dev;
            if (!list.TryGetValue(mac, out dev))
            {
                dev = new NetDev { MAC = mac };
                list[mac] = dev;
            }
            return dev;
        }

        byte[] MacBytes()
        {
            return MAC.Split(':').Select(x => Convert.ToByte(x, 16)).ToArray();
        }

        /// <summary>
        /// The request for this device's parameters (first protocol).
        /// </summary>
        public byte[] GetParaPackageFrame()
        {
            return new byte[] { 0xFF, 0x01, 0x02, 0x00 }.Concat(MacBytes()).ToArray();
        }

        /// <summary>
        /// The packet that saves IP, Mask, Gateway and DevName on the device, in the protocol it was
        /// found by.
        /// </summary>
        public byte[] GetSaveParaPackageFrame()
        {
            if (netComm != null)
            {
                netComm.cmd = 0x01;
                PutText(DevName, netComm.name, 0, netComm.name.Length);
                PutIP(IP, netComm.ip, 0);
                PutIP(Mask, netComm.mask, 0);
                PutIP(Gateway, netComm.gateway, 0);
                return ObjHelper.RawSerialize(netComm);
            }
            byte[] b = new byte[130];
            new byte[] { 0xFF, 0x01, 0x03, 0x00 }.CopyTo(b, 0);
            MacBytes().CopyTo(b, 4);
            PutIP(IP, b, 10);
            PutIP(Mask, b, 14);
            PutIP(Gateway, b, 18);
            b[22] = (byte)workType;
            BitConverter.GetBytes(PortNo).CopyTo(b, 23);
            PutText(DevName, b, 25, 22);
            return b;
        }
    }
}
