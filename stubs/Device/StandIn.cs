// Stand-in for the real DSP devices: plays two devices on loopback (device 1, the 8-input model,
// found through discovery on UDP 1500; device 2, the other model, through UDP 50000), each with
// its own TCP server speaking the device protocol. Usable in-process from tests:
//   var s = StandIn.Start(assetsDir, log); s.Command("unplug 1"); ... s.Stop();
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Device
{
    public sealed class StandIn
    {
        readonly TextWriter output;
        readonly List<DspDevice> devices = new List<DspDevice>();
        Discovery discovery;

        StandIn(TextWriter log)
        {
            output = log ?? TextWriter.Null;
        }

        internal void Log(string line)
        {
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        /// <summary>The app's Assets/xml, looked for upward from the working and program folders.</summary>
        public static string FindAssets()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string p = Path.Combine(dir.FullName, "TouchController", "Assets", "xml");
                    if (File.Exists(Path.Combine(p, "DevListData.xml")))
                        return p;
                }
            throw new DirectoryNotFoundException("TouchController/Assets/xml not found; pass --assets <dir>");
        }

        /// <summary>Starts the devices (tables from assetsDir, or found when null); throws when a port is taken.</summary>
        public static StandIn Start(string assetsDir, TextWriter log)
        {
            var s = new StandIn(log);
            var models = ModelTables.Load(assetsDir ?? FindAssets());
            if (models.Count == 0)
                throw new InvalidDataException("no device model in DevListData.xml");
            Model first = models.FirstOrDefault(m => m.Inputs == 8) ?? models[0];
            Model second = models.FirstOrDefault(m => m != first) ?? first;
            s.devices.Add(new DspDevice(new DeviceInfo { Number = 1, ProId = first.ProId, CpuId = 0x5D100001, DevAddr1 = 1, DevAddr = 1,
                Address = "127.0.0.2", TcpPort = 5001, Mac = "02:5D:00:00:00:01", DiscoveryPort = Discovery.Port1 }, first, s.Log));
            s.devices.Add(new DspDevice(new DeviceInfo { Number = 2, ProId = second.ProId, CpuId = 0x5D100002, DevAddr1 = 2, DevAddr = 2,
                Address = "127.0.0.3", TcpPort = 5002, Mac = "02:5D:00:00:00:02", DiscoveryPort = Discovery.Port2 }, second, s.Log));
            try
            {
                s.discovery = new Discovery(s.devices, s.Log);
                s.discovery.Start();
                foreach (var d in s.devices)
                    d.Plug();
            }
            catch
            {
                s.Stop();
                throw;
            }
            foreach (var d in s.devices)
            {
                var i = d.Info;
                s.Log($"dev{i.Number}: \"{d.Name}\" proid {i.ProId} cpuid 0x{i.CpuId:X8} addr {i.DevAddr1}/{i.DevAddr} " +
                      $"tcp {i.Address}:{i.TcpPort} mac {i.Mac} discovery udp {i.DiscoveryPort}");
            }
            s.Log("ready: save N NAME | devK save N NAME | unplug N | plug N | quit");
            return s;
        }

        /// <summary>Runs one command line; false after quit.</summary>
        public bool Command(string line)
        {
            var w = (line ?? "").Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return true;
            string cmd = w[0].ToLowerInvariant(), rest = w.Length > 1 ? w[1].Trim() : "";
            IEnumerable<DspDevice> targets = devices;
            int n = 0;
            if (cmd.StartsWith("dev") && int.TryParse(cmd.Substring(3), out n))
            {
                targets = devices.Where(d => d.Info.Number == n).ToList();
                w = rest.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                cmd = w.Length > 0 ? w[0].ToLowerInvariant() : "";
                rest = w.Length > 1 ? w[1].Trim() : "";
            }
            var a = rest.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            bool hasNum = int.TryParse(a.Length > 0 ? a[0] : "", out n);
            switch (cmd)
            {
                case "quit":
                    Stop();
                    return false;
                case "save" when hasNum && a.Length > 1:
                    foreach (var d in targets)
                        Log(d.Save(n, TrimUtf8(a[1], 16)));
                    return true;
                case "unplug" when hasNum:
                case "plug" when hasNum:
                    var dev = devices.FirstOrDefault(d => d.Info.Number == n);
                    if (dev == null)
                        Log($"no device {n}");
                    else if (cmd == "plug")
                    {
                        try { dev.Plug(); Log($"dev{n}: plugged in, listening on {dev.Info.Address}:{dev.Info.TcpPort}"); }
                        catch (InvalidOperationException e) { Log(e.Message); }
                    }
                    else
                    {
                        dev.Unplug();
                        Log($"dev{n}: unplugged, TCP listener and connections closed");
                    }
                    return true;
                default:
                    Log("commands: save N NAME | devK save N NAME | unplug N | plug N | quit");
                    return true;
            }
        }

        static string TrimUtf8(string s, int max)
        {
            while (System.Text.Encoding.UTF8.GetByteCount(s) > max)
                s = s.Substring(0, s.Length - 1);
            return s;
        }

        /// <summary>Closes every socket the stand-in opened.</summary>
        public void Stop()
        {
            discovery?.Stop();
            foreach (var d in devices)
                d.Unplug();
        }
    }
}
