/*
 * Describes device parameters as a module header plus packed, sequentially laid out structures
 * whose byte layout follows the field order. Each DevParam subclass adds one or two such structure
 * fields. Parts finds those fields by reflection, and Clone uses Parts to deep-copy each one
 * through its own Clone, which hands the work to ObjHelper.RawClone. ProDevInf, ProDevName,
 * ProHardwareVer and ProFactoryName are plain packed records outside that scheme. They are not
 * cloneable and carry no module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DevOperate
{
    /// <summary>
    /// A device parameter: the module it belongs to and the packed structures a frame carries for
    /// it (its other public fields, in declaration order). Clone copies those structures too.
    /// </summary>
    public abstract class DevParam : ICloneable
    {
        /// <summary>
        /// Parts leaves this field out by its name, and Clone copies it separately, so it is never
        /// cloned twice.
        /// </summary>
        public DevModule DevModule = new DevModule();

        /// <summary>
        /// GetFields without DeclaredOnly also returns inherited public fields, which is why
        /// DevModule has to be filtered out. MetadataToken follows declaration order within a type,
        /// so ProPresetLockParam yields Preset and then PresetLockParam.
        /// </summary>
        internal IEnumerable<FieldInfo> Parts
        {
            get
            {
                return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Where(f => f.Name != "DevModule").OrderBy(f => f.MetadataToken);
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies only references. Without the next steps the copy would share
            // its module and parts with the original, and editing one would change both.
            DevParam copy = (DevParam)MemberwiseClone();
            copy.DevModule = (DevModule)DevModule.Clone();
            foreach (FieldInfo f in Parts)
            {
                // Each part must be non-null and implement ICloneable. A null field throws
                // NullReferenceException, and a part that is not ICloneable throws
                // InvalidCastException.
                f.SetValue(copy, ((ICloneable)f.GetValue(this)).Clone());
            }
            return copy;
        }
    }

    /// <summary>
    /// With Pack = 1 no padding is inserted, so this marshals as just the two bytes of Index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DevModule : ICloneable
    {
        public ushort Index;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    /// <summary>
    /// Marshalled with no padding: Mute at offset 0, Phase at 1, and Value at 2 to 5, 6 bytes in
    /// all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Gain : ICloneable
    {
        public byte Mute;
        public byte Phase;
        public float Value;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    /// <summary>
    /// Same members as Gain but in another order, so the bytes differ: the float is at offsets 0 to
    /// 3, Mute at 4 and Phase at 5.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Mixer : ICloneable
    {
        public float Gain;
        public byte Mute;
        public byte Phase;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    /// <summary>
    /// Packed layout is Mute at 0, Auto at 1, Priority at 2 and 3, and Pre_Gain at 4 to 7, 8 bytes
    /// in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AutoMix_In_Set : ICloneable
    {
        public byte Mute;
        public byte Auto;
        public ushort Priority;
        public float Pre_Gain;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    /// <summary>
    /// Three 4-byte fields, 12 bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AutoMix_Out_Set : ICloneable
    {
        public uint ResponseTime;
        public float Out_Gain;
        public float Slope;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class Chanel_Name_Set : ICloneable
    {
        /// <summary>
        /// In an Ansi structure this fixed array marshals as exactly 8 one-byte characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] Name = new char[8];
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DspVu : ICloneable
    {
        public float Level;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Preset : ICloneable
    {
        public byte Index;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class PresetLockParam : ICloneable
    {
        /// <summary>
        /// Two single bytes, then the 8 password characters, 10 bytes in all.
        /// </summary>
        public byte LockObject;
        public byte UnlockErrLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public char[] LockPassword = new char[8];
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CameraChannelSet : ICloneable
    {
        public byte Protocol;
        public byte Priority;
        public byte Preset_Position;
        public byte Camera_Address;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    /// <summary>
    /// A float and two uints take offsets 0 to 11, then the two bytes take 12 and 13, 14 bytes in
    /// all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CameraFuncSet : ICloneable
    {
        public float Thrd;
        public uint Attack;
        public uint Release;
        public byte OnOff;
        public byte Valid_Channel;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class CameraStatusRead : ICloneable
    {
        public byte Act_Channel;
        public byte Camera_Position;
        public object Clone() { return ObjHelper.RawClone(this); }
    }

    public class ProGain : DevParam { public Gain Gain = new Gain(); }
    public class ProMixer : DevParam { public Mixer Mixer = new Mixer(); }
    /// <summary>
    /// The part field is named Mixer here and in ProAutoMix_Out_Set although its types differ.
    /// Parts and Clone find fields by reflection, so the name does not affect copying.
    /// </summary>
    public class ProAutoMix_In_Set : DevParam { public AutoMix_In_Set Mixer = new AutoMix_In_Set(); }
    public class ProAutoMix_Out_Set : DevParam { public AutoMix_Out_Set Mixer = new AutoMix_Out_Set(); }
    public class ProChanel_Name_Set : DevParam { public Chanel_Name_Set Chanel_Name_Set = new Chanel_Name_Set(); }
    public class ProDspVu : DevParam { public DspVu DspVu = new DspVu(); }
    /// <summary>
    /// Two parts. Clone copies them in declaration order, Preset first.
    /// </summary>
    public class ProPresetLockParam : DevParam
    {
        public Preset Preset = new Preset();
        public PresetLockParam PresetLockParam = new PresetLockParam();
    }
    public class ProCameraChannelSet : DevParam { public CameraChannelSet CameraChannelSet = new CameraChannelSet(); }
    public class ProCameraFunctionSet : DevParam { public CameraFuncSet CameraFuncSet = new CameraFuncSet(); }
    public class ProCameraStatusRead : DevParam { public CameraStatusRead CameraStatusRead = new CameraStatusRead(); }

    /// <summary>
    /// What a device says of itself in answer to a broadcast.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProDevInf
    {
        /// <summary>
        /// Packed, the record is 14 bytes: three uints and then a ushort.
        /// </summary>
        public uint ProId;
        public uint CpuId;
        public uint DevAddr1;
        public ushort DevAddr;
    }

    public class BaseMode
    {
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class ProDevName
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] DevName = new char[16];
        /// <summary>
        /// Only trailing NULs are cut. A name filling all 16 characters is kept whole, and a NUL in
        /// the middle stays in the string.
        /// </summary>
        public override string ToString() { return new string(DevName).TrimEnd('\0'); }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class ProHardwareVer
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] HardwareVer = new char[16];
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class ProFactoryName
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public char[] FactoryName = new char[16];
    }
}
