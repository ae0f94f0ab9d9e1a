namespace DevOperate
{
    /// <summary>
    /// Function codes of the device protocol (byte 1 of a frame, see FrameBuild).
    /// </summary>
    public enum CFunIndex : byte
    {
        F_Broadcast = 1,
        F_Dormancy = 2,
        F_OnlineTest = 3,
        F_ReadData = 4,
        F_WriteData = 5,
        F_ReadHwVer = 6,
        F_ReadFacPara = 7,
        F_ReadDevName = 8,
        F_ReadPreset = 9,
        F_ReadPreset2 = 10,
        F_PresetName = 11,
        F_SetFactoryPasswd = 12,
        F_READ_HARDWARE_VERSION = F_ReadHwVer,
        F_READ_FACTORY_NAME = F_ReadFacPara,
        F_READ_DEVNAME = F_ReadDevName,
    }

    /// <summary>
    /// How a project row reaches its device; the "PortType" column holds it as an int.
    /// </summary>
    public enum TTrSendType
    {
        wtCUDP = 5,
    }

    /// <summary>
    /// Column type of the group table's "linkmode".
    /// </summary>
    public enum LinkMode
    {
    }
}
