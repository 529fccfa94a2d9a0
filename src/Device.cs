/*
 * Describes devices. DeviceInfo holds seven descriptive strings, DeviceKeys translates between
 * one-byte device type codes and string keys, and the last two classes hold protocol command
 * numbers and framing constants. GetKeyTypeName turns a type byte plus a module id into a key, and
 * splits type 0x0E into two keys by a field of the id.
 */
using System.Collections.Generic;

/// <summary>
/// Plain holder. The constructor copies its seven arguments in order into the backing fields, and
/// each property reads or writes one field with no checks, so null or empty strings pass straight
/// through.
/// </summary>
public class DeviceInfo
{
    private string _time;
    private string _description;
    private string _loadder;
    private string _app;
    private string _cpuid;
    private string _moduleType;
    private string _moduleID;

    public string App
    {
        get { return _app; }
        set { _app = value; }
    }

    public string Loadder
    {
        get { return _loadder; }
        set { _loadder = value; }
    }

    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }

    public string Time
    {
        get { return _time; }
        set { _time = value; }
    }

    public string CPU_id
    {
        get { return _cpuid; }
        set { _cpuid = value; }
    }

    public string Module_Type
    {
        get { return _moduleType; }
        set { _moduleType = value; }
    }

    public string Module_Id
    {
        get { return _moduleID; }
        set { _moduleID = value; }
    }

    public DeviceInfo(string time, string description,
                    string loadder, string app,
                    string cpuid, string moduletype, string moduleid)
    {
        _time = time;
        _description = description;
        _loadder = loadder;
        _app = app;
        _cpuid = cpuid;
        _moduleType = moduletype;
        _moduleID = moduleid;
    }
}

public class DeviceKeys
{
    public const string MOTOR = "motor";
    public const string UWB = "uwb";
    public const string UWB_REF = "uwb_ref";
    public const string MAINBOARD = "mainboard";
    public const string STRIKE = "strike";
    public const string BLOODBAR = "bloodbar";
    public const string SPEEDDETECT = "speedDetect";
    public const string RFID = "RFID";
    public const string CAMERA = "camera";
    public const string VIDEOTRANSFER = "videotransfer";
    public const string WIRELESS = "wireless";
    public const string ROBOTCONTROL = "robotcontrol";
    public const string BLOODPOOL = "bloodpool";
    public const string TRAP = "trap";
    public const string AIRCRAFTTRIGGER = "aircrafttrigger";
    public const string PC = "pc";

    /// <summary>
    /// Maps a type byte to a key. 0x0E maps only to uwb, so telling uwb_ref apart needs
    /// GetKeyTypeName. Indexing with an unlisted byte such as 0x0F throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<byte, string> Dic_DeviceTypeToString = new Dictionary<byte, string>(){
        {0x01,MAINBOARD},{0x02,STRIKE},{0x03,SPEEDDETECT},{0x04,RFID},
        {0x05,BLOODBAR},{0x06,CAMERA},{0x07,VIDEOTRANSFER},{0x08,WIRELESS},
        {0x09,MOTOR},{0x0A,ROBOTCONTROL},{0x0B,BLOODPOOL},{0x0C,TRAP},
        {0x0D,AIRCRAFTTRIGGER},{0x0E,UWB},{0x80,PC}};

    /// <summary>
    /// Maps a key to a type byte. Both uwb and uwb_ref give 0x0E, so sending uwb_ref through this
    /// table and back through Dic_DeviceTypeToString yields uwb.
    /// </summary>
    public static Dictionary<string, byte> Dic_DeviceKeyToType = new Dictionary<string, byte>(){
        {MAINBOARD,0x01},{STRIKE,0x02},{SPEEDDETECT,0x03},{RFID,0x04},
        {BLOODBAR,0x05},{CAMERA,0x06},{VIDEOTRANSFER,0x07},{WIRELESS,0x08},
        {MOTOR,0x09},{ROBOTCONTROL,0x0A},{BLOODPOOL,0x0B},{TRAP,0x0C},
        {AIRCRAFTTRIGGER,0x0D},{UWB,0x0E},{UWB_REF,0x0E},{PC,0x80}};

    public static string GetKeyTypeName(byte type, byte id)
    {
        string name = "";

        // Type 0x0E is resolved from the id instead of the table. When the field that
        // Utility.BitFormOneByte(id, 5, 3) returns is 0, the key is uwb_ref; any other value gives
        // uwb.
        if (type==0x0E)
        {
            if (Utility.BitFormOneByte(id, 5, 3) == 0)
            {
                name = UWB_REF;
            }
            else
            {
                name = UWB;
            }
        }
        else
        {
            // Every other type goes through the dictionary indexer, so an unlisted type throws
            // instead of returning the empty starting name.
            name = DeviceKeys.Dic_DeviceTypeToString[type];
        }

        return name;
    }
}

/// <summary>
/// Command numbers carried in frame headers. 0x80 to 0x83 hold the same values as EventID's
/// CMD_MOTOR_DEVICE_INFO through CMD_MOTOR_UPDATE_END, and ProtocalManager.CommonCheckDevicePackage
/// uses 0x80.
/// </summary>
public class ProtocolCommand
{
    /// <summary>
    /// 设备出错或者重启请求
    /// </summary>
    public const int CMD_ID_QUERY_DEVICE_INFO = 0x80;

    /// <summary>
    /// 使能升级
    /// </summary>
    public const int CMD_ID_UPGRADE_START = 0x81;

    /// <summary>
    /// 开始传输升级固件
    /// </summary>
    public const int CMD_ID_UPGRADE_DATA = 0x82;

    /// <summary>
    /// 发送结束指令
    /// </summary>
    public const int CMD_ID_UPGRADE_END = 0x83;

    //----------------------------------
    ///motor;
    public const int CMD_ID_MOTOR_DATA_EXCHANGE = 6400;

    /// <summary>
    /// Motor commands run consecutively from 6400, data exchange, to 6404, advanced set.
    /// </summary>
    public const int CMD_ID_MOTOR_BASIC_CHECK = 6401;

    public const int CMD_ID_MOTOR_BASIC_SET = 6402;

    public const int CMD_ID_MOTOR_ADVANCE_CHECK = 6403;

    public const int CMD_ID_MOTOR_ADVANCE_SET = 6404;

    //----------------------------------
    ///UWB;
    ///查询/获取小车绝对位置,朝向角
    public const int CMD_UWB_GET_POS_YAW = 5889;

    public const int CMD_UWB_IMU_CALIB = 5890;

    ///配置设置UWB的Anchor的绝对位置参数
    public const int CMD_UWB_SET_ANCH_POS = 5891;

    ///配置UWB Anchor设备绝对位置参数查询/读取
    public const int CMD_UWB_GET_ANCH_POS = 5892;

    ///配置设置设备工作模式
    public const int CMD_UWB_SET_WORK_MODE = 5893;

}

public class ProtocolMicroDef
{
    public const int VERIFY_TYPE_MD5 = 1;
    public const int VERIFY_TYPE_NONE = 0;
    public const int FIRMWAR_BLOCK_SIZE = 256;
}
