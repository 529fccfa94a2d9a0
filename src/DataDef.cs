using System.Runtime.InteropServices;

/// <summary>
/// Names and numbers of the wire protocol. Every value is taken from ProtocolCommand,
/// RFID_Protocal_Command or DeviceKeys, so one id never has two numbers.
/// </summary>
public class DataDef
{
    public class Command
    {
        public const ushort QUERY_DEVICE_INFO = ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO;
        public const ushort DATA_EXCHANGE = ProtocolCommand.CMD_ID_MOTOR_DATA_EXCHANGE;
        public const ushort PARAMETER_CHECK = ProtocolCommand.CMD_ID_MOTOR_BASIC_CHECK;
        public const ushort BASICPARAM_SET_REQ = ProtocolCommand.CMD_ID_MOTOR_BASIC_SET;
        public const ushort ADVANCED_CHECK_REQ = ProtocolCommand.CMD_ID_MOTOR_ADVANCE_CHECK;
        public const ushort ADVANCED_PARA_SET = ProtocolCommand.CMD_ID_MOTOR_ADVANCE_SET;
        public const ushort UWB_GET_MODULE_INFO = ProtocolCommand.CMD_UWB_GET_POS_YAW;
        public const ushort UWB_SET_IMUML0_CALIB = ProtocolCommand.CMD_UWB_IMU_CALIB;
        public const ushort UWB_SET_ANCH_POS = ProtocolCommand.CMD_UWB_SET_ANCH_POS;
        public const ushort UWB_GET_ANCH_POS = ProtocolCommand.CMD_UWB_GET_ANCH_POS;
        public const ushort UWB_SET_WORK_MODEL = ProtocolCommand.CMD_UWB_SET_WORK_MODE;
        public const ushort RFID_Read_Req = RFID_Protocal_Command.CMD_RFID_REQ;
        public const ushort RFID_Read_Resp = RFID_Protocal_Command.CMD_RFID_READ;
        public const ushort RFID_Write = RFID_Protocal_Command.CMD_RFID_WRITE;
    }

    public class DeviceName
    {
        public const string MOTOR = DeviceKeys.MOTOR;
        public const string UWB = DeviceKeys.UWB;
        public const string UWB_REF = DeviceKeys.UWB_REF;
        public const string MAINBOARD = DeviceKeys.MAINBOARD;
        public const string STRIKE = DeviceKeys.STRIKE;
        public const string BLOODBAR = DeviceKeys.BLOODBAR;
        public const string CAMERA = DeviceKeys.CAMERA;
        public const string RFID = DeviceKeys.RFID;
        public const string SpeedDetect = DeviceKeys.SPEEDDETECT;
        public const string WIRELESS_TRANSMISSION = DeviceKeys.WIRELESS;
        public const string REFEREE = DataManager.RefereeProductID;
    }

    public class DataType
    {
        public const string BASE = "base";
    }

    public class SubModuleType
    {
        public const byte UNKNOW = 0xFF;
        public const byte UPPER_LAYER = (byte)PelsaNo.ModuleType_e.OTHER;
        public const byte DT7 = 0x09;
    }

    public class SubModuleID
    {
        public const byte UNKNOW = 0xFF;
        public const byte LEFT_FRONT = 0x01;
    }

    public class RobotType
    {
        public const byte ALL = 0xFF;
    }

    public class RobotID
    {
        public const byte ALL = 0xFF;
    }

    public enum MOUDLE_ID
    {
        UPPER_LAYER = 0,
    }
}

namespace PelsaNo
{
    public enum HdrFlag_e
    {
        PROTO_FRAME_DELIMITER = 0x5A,
    }

    public enum ModuleType_e
    {
        OTHER = 0x80,
    }

    public enum GimbalCmd_e
    {
        UPGRADE_START = ProtocolCommand.CMD_ID_UPGRADE_START,
        UPGRADE_DATA = ProtocolCommand.CMD_ID_UPGRADE_DATA,
        UPGRADE_END = ProtocolCommand.CMD_ID_UPGRADE_END,
    }

    public enum UpgradeCmd_e
    {
        UPGRADE_START_ACK = ProtocolCommand.CMD_ID_UPGRADE_START,
        UPGRADE_DATA_ACK = ProtocolCommand.CMD_ID_UPGRADE_DATA,
        UPGRADE_END_ACK = ProtocolCommand.CMD_ID_UPGRADE_END,
    }
}

/// <summary>
/// Frame checksums: CRC-8 (reflected 0x8C, init 0xFF) over the header, CRC-16/MCRF4XX (reflected
/// 0x8408, init 0xFFFF) over everything before the tail.
/// </summary>
public class CRCCheck
{
    public static byte GetCRC8(byte[] data, int len)
    {
        byte crc = 0xFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++)
            {
                crc = (byte)((crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
            }
        }
        return crc;
    }

    public static ushort GetCRC16(byte[] data, int len)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++)
            {
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
        }
        return crc;
    }
}

#region 协议结构体
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct module_property_t
{
    public byte type;
    public byte id;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct robot_property_t
{
    public byte type;
    public byte id;

    public static implicit operator robot_property_t(module_property_t m)
    {
        robot_property_t r;
        r.type = m.type;
        r.id = m.id;
        return r;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CommonHeader_V3
{
    public byte hdr_flag;
    public ushort length;
    public ushort cmd_Id;
    public ushort seq_num;
    public module_property_t sender;
    public module_property_t receiver;
    public robot_property_t robot;
    public byte crc8;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct CommonTail
{
    public ushort crc16;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct query_device_info_ack_t
{
    public uint loader_version;
    public uint app_version;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public byte[] deviceId;
    public uint reserved;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_data_exchage_request_t
{
    public byte dt_id;
    public byte control_model;
    public short model_value;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_data_exchage_ack_t
{
    public byte recode;
    public byte dt_id;
    public ushort dt_valtage;
    public short dt_ecurrent;
    public short dt_rotationalspeed;
    public byte dt_dttemperature;
    public byte dt_motortemperature;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_parameter_check_ack_t
{
    public byte recode;
    public byte dt_id;
    public byte dt_code;
    public byte dt_pwm_model;
    public ushort dt_pwm_speedp;
    public ushort dt_pwm_speedi;
    public ushort dt_pwm_usermaxspeed;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_basicparam_set_request_t
{
    public byte dt_id;
    public byte dt_rerurndefault;
    public byte dt_pwm_model;
    public ushort dt_pwm_speedp;
    public ushort dt_pwm_speedi;
    public ushort dt_pwm_usermaxspeed;
    public byte setpara;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_basicparam_set_ack_t
{
    public byte recode;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_crypticparam_check_ack_t
{
    public byte recode;
    public byte dt_id;
    public ushort dt_outvoltage_limit;
    public ushort dt_outecurrent_limit;
    public ushort dt_outrotate_limit;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_crypticparam_set_request_t
{
    public byte dt_id;
    public ushort dt_outvoltage_limit;
    public ushort dt_outecurrent_limit;
    public ushort dt_outrotate_limit;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct motor_crypticparam_set_ack_t
{
    public byte recode;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct module_info_req_t
{
    public byte bend;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct module_info_t
{
    public short x;
    public short y;
    public ushort yaw;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
    public short[] distance;
    public short err_mask;
    public short reserved;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct set_anch_pos_t
{
    public byte anch_id;
    public short x;
    public short y;
    public short z;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct get_anch_pos_t
{
    public byte anch_id;
    public short x;
    public short y;
    public short z;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct set_work_model_t
{
    public byte id;
    public byte mode;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ack_t
{
    public ushort ack;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct RFID_data_t
{
    public byte cardtype;
    public ushort duritiontime;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
    public byte[] property;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct upgrade_start_request_t
{
    public byte encrypt_type;
    public uint length;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public byte[] deviceId;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct upgrade_start_ack_t
{
    public byte ret_code;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct upgrade_data_request_t
{
    public uint sequence;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public byte[] deviceId;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] data;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct upgrade_data_ack_t
{
    public byte ret_code;
    public uint sequence;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct upgrade_end_request_t
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    public byte[] deviceId;
    public byte verify_type;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] verify_data;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct upgrade_end_ack_t
{
    public byte ret_code;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct firmware_file_header
{
    public uint firmware_version;
    public uint raw_data_length;
    public byte encrypt_type;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] raw_checksum;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct firmware_file_tail
{
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    public byte[] checksum;
}
#endregion

/// <summary>
/// One upload in progress: the image sent block by block, and what the start and end requests
/// carry.
/// </summary>
public class UpdateEntity
{
    public byte[] cache;
    public byte encypt;
    public uint data_size;
    public uint seq;
    public byte[] deviceid;
    public byte[] md5;
    public robot_property_t robot;
    public byte receiverid;
}
