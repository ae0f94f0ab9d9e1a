using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace DevOperate
{
    /// <summary>
    /// The TCP links to the devices (one per device address) and the one thread that sends the
    /// queued frames: each pass takes one frame from every device's queue.
    /// </summary>
    public static class TcpSend
    {
        public static Dictionary<string, Queue<DataFrame>> DevFrameList = new Dictionary<string, Queue<DataFrame>>();
        public static Thread SendThd;
        public delegate void OffLineEvents(string guid);
        /// <summary>
        /// Raised with the guid of every device on a link that dropped.
        /// </summary>
        public static event OffLineEvents DevOffLine;

        static Dictionary<string, TcpClient> _links = new Dictionary<string, TcpClient>();
        static volatile bool _running;

        public static void SendThreadStart()
        {
            if (SendThd != null && SendThd.IsAlive)
                return;
            _running = true;
            SendThd = new Thread(SendLoop) { IsBackground = true, Name = "TcpSend" };
            SendThd.Start();
        }

        public static void SendThreadClose()
        {
            _running = false;
        }

        static void SendLoop()
        {
            while (_running)
            {
                List<DataFrame> frames = new List<DataFrame>();
                lock (DevFrameList)
                {
                    foreach (Queue<DataFrame> queue in DevFrameList.Values)
                    {
                        if (queue.Count > 0)
                            frames.Add(queue.Dequeue());
                    }
                }
                foreach (DataFrame frame in frames)
                {
                    Send(frame);
                }
                Thread.Sleep(frames.Count == 0 ? 5 : 1);
            }
        }

        /// <summary>
        /// A frame goes to the link of its row's address; a key with no row (a search) reaches every link.
        /// </summary>
        static void Send(DataFrame frame)
        {
            try
            {
                List<TcpClient> targets;
                DataRow row = DataReceive.RowOf(frame.Key);
                lock (_links)
                {
                    if (row == null)
                        targets = _links.Values.ToList();
                    else
                        targets = _links.Where(l => l.Key == row["ip"].ToString()).Select(l => l.Value).ToList();
                }
                foreach (TcpClient client in targets)
                {
                    client.GetStream().Write(frame.Data, 0, frame.Data.Length);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the link to ip:port unless one is open; false when the device can't be reached.
        /// </summary>
        public static bool ConnectTCP(string ip, int port)
        {
            lock (_links)
            {
                if (_links.ContainsKey(ip))
                    return true;
            }
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(ip, port).Wait(2000))
                {
                    client.Dispose();
                    return false;
                }
            }
            catch (Exception)
            {
                client.Dispose();
                return false;
            }
            lock (_links)
            {
                _links[ip] = client;
            }
            new Thread(() => Receive(ip, client)) { IsBackground = true, Name = "TcpReceive " + ip }.Start();
            return true;
        }

        public static void CloseTCP(string ip)
        {
            TcpClient client;
            lock (_links)
            {
                if (!_links.TryGetValue(ip, out client))
                    return;
                _links.Remove(ip);
            }
            client.Close();
        }

        static void Receive(string ip, TcpClient client)
        {
            DataReceive.ReadLink(ip, client.GetStream());
            lock (_links)
            {
                // A link closed by CloseTCP is already gone and is not a device going offline.
                if (!_links.TryGetValue(ip, out TcpClient open) || open != client)
                    return;
                _links.Remove(ip);
            }
            client.Close();
            foreach (string guid in DataReceive.GuidsOf(ip))
            {
                DataReceive.SetOnline(guid, DataReceive.MessOf(guid), false, false);
                DevOffLine?.Invoke(guid);
            }
        }
    }
}
