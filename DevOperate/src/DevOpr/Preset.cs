using System.Runtime.InteropServices;

namespace DevOperate.DevOpr
{
    /// <summary>
    /// Makes the preset LoadNo current on the device.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProPresetLoad
    {
        public uint LoadNo;
    }

    /// <summary>
    /// Names the preset PresetNo; sent with F_PresetName it asks for that preset's name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProPresetSave
    {
        public uint PresetNo;
    }

    /// <summary>
    /// Asks which preset slots hold a preset; it carries nothing.
    /// </summary>
    public class ProPresetInfoGet : DevParam
    {
    }
}
