using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using Android.Content;
using System.Net.NetworkInformation;
using Java.Net;
using System.Threading;
using Android.Net.Wifi;

namespace DevOperate
{
    public class ScanNetWorkDev
    {
        /// <summary>
        /// Gates the SetText logging in both StartReceive overloads.
        /// </summary>
        private bool debug = false;
        /// <summary>
        /// Keys are the Wi-Fi IP, a colon, and the bound local port. The IP part is compared in
        /// ScanStart, and the port suffix is matched in the constructor and in ScanStart.
        /// </summary>
        public static Dictionary<String, UdpClient> my_socketList;
        /// <summary>
        /// The TOUCHCONTROLLER_BROADCAST environment variable can replace the limited broadcast
        /// address. Both remote endpoints below are built from this one address.
        /// </summary>
        private IPAddress m_GroupAddress_S;
        private IPEndPoint m_RemoteEP;
        private IPEndPoint WCHm_RemoteEP;

        public delegate void NetDeviceEvents(NetDev netDev);
        public static event NetDeviceEvents FoundNetDeviceEvents;
        public static event NetDeviceEvents GetNetDeviceParaEvents;
        public delegate void NetDeviceSaveParaCallBack(Byte[] buffer);
        public static event NetDeviceSaveParaCallBack NetDeviceSaveParaCallBackEvents;
        /// <summary>
        /// ScanStart pairs the ports: sockets bound to 11022 send to port 1500, and sockets bound
        /// to 60000 send to port 50000.
        /// </summary>
        const int LocalPort = 11022;
        const int RemotePort = 1500;
        const int QUALABEXLocalPort = 60000;
        const int QUALABEXRemotePort = 50000;

        /// <summary>
        /// Each new scanner empties this list, so decoded devices from an earlier scan do not carry
        /// over.
        /// </summary>
        public static Dictionary<String, NetDev> netDevList;

        private byte[] receivebuffer;
        private Context _context;
        public ScanNetWorkDev(Context context)
        {
            _context = context;
            // Created only once and then reused by later instances, so open sockets outlive the
            // scanner that made them.
            if (my_socketList == null)
                my_socketList = new Dictionary<String, UdpClient>();
            if (netDevList == null)
                netDevList = new Dictionary<string, NetDev>();
            else
                lock (netDevList)
                    netDevList.Clear();
            receivebuffer = new Byte[1024];
            string probeAddress = System.Environment.GetEnvironmentVariable("TOUCHCONTROLLER_BROADCAST");
            m_GroupAddress_S = string.IsNullOrEmpty(probeAddress) ? IPAddress.Broadcast : IPAddress.Parse(probeAddress);
            m_RemoteEP = new IPEndPoint(m_GroupAddress_S, RemotePort);
            WCHm_RemoteEP = new IPEndPoint(m_GroupAddress_S, QUALABEXRemotePort);
            String LocalIP = GetIP(context);
            int[] PortArrary = new[] { LocalPort, QUALABEXLocalPort };
            lock (my_socketList)
            foreach (int port in PortArrary)
            {
                String LocalIpPort = LocalIP.Trim() + ":" + port;
                // A socket of this port opened under an earlier Wi-Fi address still holds the port,
                // so it is closed before the port is bound again.
                foreach (String stale in my_socketList.Keys.Where(k => k.EndsWith(":" + port) && k != LocalIpPort).ToList())
                {
                    my_socketList[stale].Close();
                    my_socketList.Remove(stale);
                }
                // If the same key is already listed, its socket and its pending receive are kept,
                // so no second BeginReceive is issued on it.
                if (!my_socketList.ContainsKey(LocalIpPort))
                {
                    // UdpClient(port) binds the port on all local interfaces. If the bind fails,
                    // the SocketException leaves the constructor.
                    UdpClient my_socket = new UdpClient(port);
                    my_socketList.Add(LocalIpPort, my_socket);
                    StartReceive(LocalIpPort);
                }
            }
        }

        private void SendSocketArgs_Completed(IAsyncResult ar)
        {
            String LocalIpPort = ar.AsyncState.ToString();
            if (my_socketList.ContainsKey(LocalIpPort))
            {
            }
        }

        /// <summary>
        /// Re-arms a receive on every listed socket. StartReceive(key) takes the same lock again,
        /// which Monitor allows on the same thread.
        /// </summary>
        public void StartReceive()
        {
            if (debug)
                SetText("receive ");
            try
            {
                lock (my_socketList)
                foreach (var key in my_socketList.Keys)
                {
                    if (my_socketList[key] != null)
                        StartReceive(key);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

        /// <summary>
        /// The key is passed as AsyncState so the callback can look the socket up again. An unknown
        /// key throws KeyNotFoundException, which is caught and logged here.
        /// </summary>
        public void StartReceive(string key)
        {
            if (debug)
                SetText("Start Receive " + key);
            try
            {
                UdpClient my_socket;
                lock (my_socketList)
                    my_socket = my_socketList[key];
                if (my_socket != null)
                    my_socket.BeginReceive(new AsyncCallback(ReceiveSocketArgs_Completed), key);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Takes the first non-loopback address of the first interface that has one, then formats
        /// that interface's hardware address. Bytes 0A 1B 2C 3D 4E 5F become "0A:1B:2C:3D:4E:5F".
        /// It returns null for an empty address or on any exception.
        /// </summary>
        private string GetWifiMac()
        {
            try
            {
                // get local IP
                Java.Net.InetAddress localIP = null;
                Java.Util.IEnumeration interfaces = Java.Net.NetworkInterface.NetworkInterfaces;
                while (interfaces.HasMoreElements)
                {
                    var nwInterface = (Java.Net.NetworkInterface)interfaces.NextElement();
                    var addresses = nwInterface.InetAddresses;
                    while (addresses.HasMoreElements)
                    {
                        var adress = (Java.Net.InetAddress)addresses.NextElement();
                        // IPv6 addresses print with colons, so only an IPv4 address is chosen.
                        if (adress.IsLoopbackAddress == false && adress.ToString().Contains(":") == false)
                        {
                            localIP = adress;
                            break;
                        }
                    }
                    if (localIP != null)
                        break;
                }
                // get mac
                byte[] macaddress = null;
                Java.Net.NetworkInterface ni = Java.Net.NetworkInterface.GetByInetAddress(localIP);
                macaddress = ni.GetHardwareAddress(); //here you get MAC.
                if (macaddress == null || macaddress.Length == 0)
                    return null;
                var builder = new System.Text.StringBuilder();
                for (var i = 0; i < macaddress.Length; i++)
                {
                    var b = macaddress[i];
                    var format = i == macaddress.Length - 1 ? "{0:X2}" : "{0:X2}:";
                    builder.Append(string.Format(format, b));
                }
                return builder.ToString();
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// After clearSocket or a rebind removes the key, buffer stays null and no new receive is
        /// started, so the receive loop for a closed socket ends here.
        /// </summary>
        private void ReceiveSocketArgs_Completed(IAsyncResult ir)
        {
            String LocalIpPort = ir.AsyncState.ToString();
            IPEndPoint sourceEndP = null;
            byte[] buffer = null;
            // clearSocket and a new scanner close a socket and drop its key under the same lock,
            // so a socket still listed here is open for EndReceive.
            lock (my_socketList)
                if (my_socketList.ContainsKey(LocalIpPort))
                    buffer = my_socketList[LocalIpPort].EndReceive(ir, ref sourceEndP);
            if (buffer != null)
            {
                if (buffer.Length != 0)
                {
                    int len = buffer.Length;
                    NetDev netDev;
                    lock (netDevList)
                        netDev = NetDev.RestoreNetDevInfo(netDevList, buffer, len);
                    if (netDev != null)
                    {
                        Console.WriteLine("Received message IP:" + netDev.IP);
                    }

                    // Replies are routed by datagram length. A 36-byte reply with no gateway yet
                    // triggers a parameter request and FoundNetDeviceEvents. A 130-byte reply
                    // raises GetNetDeviceParaEvents, a 4-byte reply passes a copy to the save
                    // callback, and a 285-byte reply is routed by its command byte.
                    if ((len == 36) && (netDev.Gateway == null))
                    {
                        netDev.GetParaPackageFrame();
                        if (FoundNetDeviceEvents != null)
                            FoundNetDeviceEvents(netDev);
                    }
                    else if (len == 130)
                    {
                        if (GetNetDeviceParaEvents != null)
                            GetNetDeviceParaEvents(netDev);
                    }
                    else if (len == 4)
                    {
                        Byte[] cmdbuffer = new Byte[len];
                        Buffer.BlockCopy(buffer, 0, cmdbuffer, 0, len);
                        if (NetDeviceSaveParaCallBackEvents != null)
                            NetDeviceSaveParaCallBackEvents(cmdbuffer);
                    }
                    else if (len == 285)
                    {
                        if (netDev.netComm != null && netDev.netComm.macText.Trim().Length > 0)
                        {
                            var mac = GetWifiMac();  // here mac maybe null
                            // With no usable MAC, pcmac keeps what the reply held.
                            if (mac != null && mac.Length > 0)
                            {
                                // "0A:1B:2C:3D:4E:5F" splits into six strings, and each is parsed
                                // as base-16 into macgroup.
                                var macBytes = mac.Split(':');
                                byte[] macgroup = new byte[6];
                                for(int macIndex =0;macIndex<macBytes.Length;macIndex ++)
                                {
                                    macgroup[macIndex] = Convert.ToByte(macBytes[macIndex], 16);
                                }
                                netDev.netComm.pcmac = macgroup;
                            }
                        }
                        // For 0x84 the command is rewritten to 0x02, and the first 24 serialized
                        // bytes are broadcast back. For 0x82 the parameter event is raised, for
                        // 0x81 all 285 bytes go to the save callback, and any other value does
                        // nothing.
                        switch (netDev.netComm.cmd)
                        {
                            case 0x84:
                                netDev.netComm.cmd = 0x02;
                                var networkBuff = ObjHelper.RawSerialize(netDev.netComm);
                                Byte[] buff = new Byte[24];
                                Buffer.BlockCopy(networkBuff, 0, buff, 0, buff.Length);
                                // With the default port of -1, this sends from every socket of the
                                // current IP and sleeps 200 ms after each send, all on this
                                // receive callback's thread.
                                ScanStart(buff);
                                break;
                            case 0x82:
                                if (GetNetDeviceParaEvents != null)
                                    GetNetDeviceParaEvents(netDev);
                                break;
                            case 0x81:
                                Byte[] cmdbuffer = new Byte[len];
                                Buffer.BlockCopy(buffer, 0, cmdbuffer, 0, len);
                                if (NetDeviceSaveParaCallBackEvents != null)
                                    NetDeviceSaveParaCallBackEvents(cmdbuffer);
                                break;
                        }
                    }
                }
                // The receive is re-armed after handling, including after an empty datagram.
                StartReceive(LocalIpPort);
            }
        }

        public void Listener()
        {
            StartReceive();
        }

        private delegate void SetTextCallback(String text);
        private void SetText(String text)
        {
            Console.WriteLine(text);
        }

        /// <summary>
        /// Sends two probes. The first is a 4-byte frame. The second is a 17-byte frame whose first
        /// 15 bytes are the ASCII flag text, whose byte 15 stays zero, and whose byte 16 is 0x04.
        /// </summary>
        public void ScanStart()
        {
            byte[] cmdbuffer = new byte[] { 255, 1, 1, 2 };
            ScanStart(cmdbuffer);
            byte[] flagFrame = new byte[17];
            var flagBytes = System.Text.Encoding.Default.GetBytes("CH9121_CFG_FLAG");
            Buffer.BlockCopy(flagBytes, 0, flagFrame, 0, flagBytes.Length);
            flagFrame[16] = 0x04;
            ScanStart(flagFrame);
        }

        /// <summary>
        /// A port of -1 selects every socket bound to the current Wi-Fi IP. Any other value selects
        /// keys whose text contains that port's digits; for example, 60000 picks the "…:60000"
        /// socket, which sends to port 50000. Every send happens under the my_socketList lock and
        /// is followed by a 200 ms pause, so receive callbacks wait on that lock while a scan runs.
        /// </summary>
        public void ScanStart(byte[] buffer, int port = -1)
        {
            int length = buffer.Length;
            try
            {
                String LocalIP = GetIP(_context);
                Console.WriteLine("LocalIP:" + LocalIP);
                lock (my_socketList)
                foreach (string key in my_socketList.Keys)
                {
                    // The text before the first colon is the IP the socket was opened under.
                    // Sockets from an earlier Wi-Fi address are skipped.
                    if (LocalIP.Trim() != key.Substring(0, key.IndexOf(":")))
                        continue;
                    UdpClient my_socket = my_socketList[key];
                    if (my_socket == null)
                    {
                        if (port == -1 || key.Contains(port.ToString()))
                        {
                            IPEndPoint SendEndP = null;
                            if (key.Contains(LocalPort.ToString()))
                            {
                                SendEndP = m_RemoteEP;
                            }
                            else if (key.Contains(QUALABEXLocalPort.ToString()))
                            {
                                SendEndP = WCHm_RemoteEP;
                            }
                            my_socket.Send(buffer, length, SendEndP);
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                    else
                    {
                        // Locking the socket keeps sends from different callers on it from
                        // interleaving.
                        lock (my_socket)
                        {
                            if (port == -1 || key.Contains(port.ToString()))
                            {
                                IPEndPoint SendEndP = null;
                                if (key.Contains(LocalPort.ToString()))
                                {
                                    SendEndP = m_RemoteEP;
                                }
                                else if (key.Contains(QUALABEXLocalPort.ToString()))
                                {
                                    SendEndP = WCHm_RemoteEP;
                                }
                                my_socket.Send(buffer, length, SendEndP);
                                System.Threading.Thread.Sleep(200);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // One exception ends the whole loop, so sockets not yet reached send nothing.
                SetText(ex.ToString());
            }
        }

        /// <summary>
        /// Sends a single ping with an empty payload, fragmentation forbidden, and a 150 ms
        /// timeout. It returns true only for a Success status, and false for any other status or
        /// any exception.
        /// </summary>
        public static bool PingIP(string DoNameOrIP)
        {
            try
            {//创建Ping对象
                using Ping ping = new Ping();
                //Ping选项设置
                PingOptions pingOption = new PingOptions();
                //数据包不能分段
                pingOption.DontFragment = true;
                //ping命令的内容：要发送的字符串
                string sendStr = "";
                byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(sendStr);
                //超时值
                int timeout = 150;
                //发送Ping数据包
                PingReply pingReply = ping.Send(DoNameOrIP, timeout, sendBytes, pingOption);
                if (pingReply.Status.ToString() == "Success")
                {

                    return true;
                }
                else
                {

                    return false;
                }
            }
            catch (Exception exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Static, so it closes the sockets of every scanner instance. It closes and drops them
        /// under the lock, so any pending receive callback then finds its key gone and stops.
        /// </summary>
        public static void clearSocket()
        {
            if (my_socketList == null || my_socketList.Count == 0)
                return;
            if (my_socketList != null)
            lock (my_socketList)
            {
                foreach (var key in my_socketList.Keys)
                {
                    my_socketList[key].Close();
                }
                my_socketList.Clear();
            }
        }

        private static String intToIp(int address)
        {
            return ((address) & 0xFF) + "." + ((address >> 8) & 0xFF) + "." + ((address >> 16) & 0xFF) + "." +
                   ((address >> 24) & 0xFF);
        }

        public static string GetIP(Context context)
        {

            WifiManager wifi_service = (WifiManager)context.GetSystemService(Context.WifiService);
            if (!wifi_service.IsWifiEnabled)
            {
                return "127.0.0.1";
            }
            return intToIp(wifi_service.ConnectionInfo.IpAddress);
        }

    }
}
