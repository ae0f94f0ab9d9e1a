// Stand-in for the real DSP devices: the start values of each device model, taken from the app's
// shipped tables (Assets/xml: DevListData, ModuleDtData, DefValueDtData) the way the app fills its
// own copy of a new device, so the stand-in starts from the values the app expects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Device
{
    /// <summary>One parameter (module row) of a model and its start value.</summary>
    internal sealed class ParamDef
    {
        public ushort Index;
        public string Module;
        public string Channel;
        public byte[] Start;    // null for VU (read only, computed)
    }

    internal sealed class Model
    {
        public uint ProId;
        public string Name;
        public List<ParamDef> Params = new List<ParamDef>();
        public int Inputs => Params.Count(p => p.Module == "GAIN" && p.Channel.Contains("In"));
    }

    internal static class ModelTables
    {
        /// <summary>Bytes of a module's value (FrameBuild's table), -1 for a module not played.</summary>
        public static int Size(string module)
        {
            switch (module)
            {
                case "GAIN": case "G_GAIN": case "MIXER": return 6;
                case "AutoMix_In_Set": case "CHANNEL_NAME_SET": return 8;
                case "AutoMix_Out_Set": return 12;
                case "VU": return 4;
                case "Preset_Lock_Set": return 11;
                default: return -1;
            }
        }

        static List<Dictionary<string, string>> Rows(string dir, string file)
        {
            return XDocument.Load(Path.Combine(dir, file)).Root.Elements()
                .Select(e => e.Elements().ToDictionary(c => c.Name.LocalName, c => c.Value.Trim()))
                .ToList();
        }

        static string Get(Dictionary<string, string> row, string col)
        {
            string v;
            return row.TryGetValue(col, out v) ? v : "";
        }

        public static List<Model> Load(string dir)
        {
            var models = new List<Model>();
            var modRows = Rows(dir, "ModuleDtData.xml");
            var defRows = Rows(dir, "DefValueDtData.xml");
            foreach (var dev in Rows(dir, "DevListData.xml"))
            {
                var m = new Model { ProId = uint.Parse(Get(dev, "proId")), Name = Get(dev, "devname") };
                string pid = m.ProId.ToString(CultureInfo.InvariantCulture);
                var defs = defRows.Where(r => Get(r, "proid") == pid).ToList();
                // The default of parmname in module (and chntype when given), "0" when missing.
                Func<string, string, string, string> def = (module, parm, chn) =>
                {
                    var r = defs.FirstOrDefault(d => Get(d, "module") == module && Get(d, "parmname") == parm
                                                     && (chn == null || Get(d, "chntype") == chn));
                    return r == null || Get(r, "defvalue") == "" ? "0" : Get(r, "defvalue");
                };
                Func<string, string, string, float> num = (module, parm, chn) =>
                    (float)decimal.Parse(def(module, parm, chn), NumberStyles.Float, CultureInfo.InvariantCulture);
                foreach (var row in modRows.Where(r => Get(r, "proid") == pid))
                {
                    var p = new ParamDef { Index = ushort.Parse(Get(row, "mdindex")), Module = Get(row, "module"), Channel = Get(row, "channel") };
                    var b = new List<byte>();
                    string ch = p.Channel;
                    switch (p.Module)
                    {
                        case "GAIN":
                        case "G_GAIN":
                            string t = p.Module == "G_GAIN" ? null : p.Module == "GAIN" && !ch.Contains("In") && ch.Contains("Out") ? "Out" : "In";
                            b.Add(byte.Parse(def(p.Module, "Mute", t)));
                            b.Add(byte.Parse(def(p.Module, "Phase", t)));
                            b.AddRange(BitConverter.GetBytes(num(p.Module, "Gain", t)));
                            break;
                        case "MIXER":
                            b.AddRange(BitConverter.GetBytes(num("MIXER", "Gain", "In-Out")));
                            // The Mute default lists the crosspoints that start passing (Mute 0).
                            b.Add((byte)(def("MIXER", "Mute", "In-Out").Split(',').Contains(ch) ? 0 : 1));
                            b.Add(byte.Parse(def("MIXER", "Phase", "In-Out")));
                            break;
                        case "AutoMix_In_Set":
                            b.Add(byte.Parse(def(p.Module, "Mute", null)));
                            b.Add(byte.Parse(def(p.Module, "Auto", null)));
                            b.AddRange(BitConverter.GetBytes(ushort.Parse(def(p.Module, "Priority", null))));
                            b.AddRange(BitConverter.GetBytes(num(p.Module, "Pre_Gain", null)));
                            break;
                        case "AutoMix_Out_Set":
                            b.AddRange(BitConverter.GetBytes(uint.Parse(def(p.Module, "Response_Time", null))));
                            b.AddRange(BitConverter.GetBytes(num(p.Module, "Out_Gain", null)));
                            b.AddRange(BitConverter.GetBytes(num(p.Module, "Slope", null)));
                            break;
                        case "CHANNEL_NAME_SET":
                            // As the app names them: the channel's last digit gives "IN A".. / "OUT 1"..
                            int d = ch[ch.Length - 1] - '0';
                            string name = ch.Contains("In") ? "IN " + (char)('A' + d) : "OUT " + (char)('1' + d);
                            b.AddRange(Encoding.ASCII.GetBytes(name.PadRight(8, '\0')));
                            break;
                        case "Preset_Lock_Set":
                            // Kept per preset slot without the slot byte: LockObject, UnlockErrLevel, password.
                            b.Add(byte.Parse(def(p.Module, "LockObject", null)));
                            b.Add(byte.Parse(def(p.Module, "UnlockErrLevel", null)));
                            b.AddRange(new byte[8]);
                            break;
                    }
                    p.Start = p.Module == "VU" ? null : b.ToArray();
                    m.Params.Add(p);
                }
                models.Add(m);
            }
            return models;
        }
    }
}
