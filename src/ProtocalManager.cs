/*
 * Builds outgoing frames. A CommonHeader_V3 struct is filled and serialized, given a CRC8 over its
 * bytes, and serialized again. It is then followed by an optional payload and a two-byte CRC16
 * over everything before it. SendPackage and SendPackageByPortName build the same frame and post
 * it as a PortSendEvent to the service in slot ID.SERVICE.COM, while CommonCheckDevicePackage
 * builds a device-info query with no payload and returns the bytes to its caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

internal class ProtocalManager
{
    #region SingleTon
    private ProtocalManager()
    {
    }
    private static ProtocalManager instance = null;
    private static object objLock = new object();

    /// <summary>
    /// Double-checked lazy creation. The outer null test skips the lock once the instance exists,
    /// and the inner test stops two racing threads from each creating one.
    /// </summary>
    public static ProtocalManager Instance
    {
        get
        {
            if (instance == null)
            {
                lock (objLock)
                {
                    if (instance == null)
                    {
                        instance = new ProtocalManager();
                    }
                }
            }

            return instance;
        }
    }

    #endregion

    /// <summary>
    /// 发布打包请求
    /// </summary>
    public static void SendPackage(string deviceName, ushort cmd_id, ushort seq,
                                    byte[] data, 
                                    int data_len,
                                    module_property_t receiver)
    {
        //帧头的大小
        int headerLen = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));
        //数据段的大小
        if (data != null && data_len > 0)
        {
            // Frame size is the header plus the tail plus the payload, and the payload counts only
            // when data is non-null and data_len is positive. The last two bytes always hold the
            // CRC16.
            headerLen += data_len;
        }

        //整帧包的长度
        byte[] raw = new byte[headerLen];

        CommonHeader_V3 com_header = new CommonHeader_V3();

        com_header.cmd_Id = cmd_id;
        com_header.hdr_flag = System.Convert.ToByte('Z');
        // Convert.ToUInt16 throws OverflowException when data_len is negative or above 65535.
        com_header.length = System.Convert.ToUInt16(data_len);
        com_header.receiver = receiver;

        // The robot field addresses RobotType.ALL with id 0, and the sender set below marks the
        // frame as coming from the upper layer.
        module_property_t mo = new module_property_t()
        {
            type = DataDef.RobotType.ALL,
            id = 0x00
        };
        com_header.robot = mo;

        module_property_t snder = new module_property_t
        {
            type = DataDef.SubModuleType.UPPER_LAYER,
            id = (byte)DataDef.MOUDLE_ID.UPPER_LAYER
        };
        com_header.sender = snder;
        com_header.seq_num = seq;
        // Computer the crc8
        byte[] HeaderByteData = Utility.StrcutToBytes(com_header);
        // CRC8 covers every header byte except the last, so the crc8 field must be the struct's
        // final byte. The header is serialized a second time because the first bytes still hold
        // crc8 as 0.
        byte crc8 = CRCCheck.GetCRC8(HeaderByteData, Marshal.SizeOf(com_header) - 1);
        com_header.crc8 = crc8;

        // Get the header again
        HeaderByteData = Utility.StrcutToBytes(com_header);

        HeaderByteData.CopyTo(raw, 0);

        if (data != null && data_len > 0)
        {
            // CopyTo copies the whole data array, starting right after the header, so data is
            // expected to be exactly data_len bytes. A longer array spills into the CRC slot or
            // throws ArgumentException.
            data.CopyTo(raw, HeaderByteData.Length);
        }

        // Compute the crc16
        ushort crc16 = CRCCheck.GetCRC16(raw, headerLen - 2);
        // The CRC16 covers all bytes except the last two and is stored low byte first: 0x1234 is
        // written as 0x34, then 0x12.
        raw[headerLen - 2] = (byte)(crc16 & 0xFF);
        raw[headerLen - 1] = (byte)((crc16 >> 8) & 0xFF);

        // The COM slot is indexed and used without a null check, so sending before that service is
        // registered throws NullReferenceException.
        var sev = ServiceManager.Instance.m_svcArr[ID.SERVICE.COM];
        sev.PostEvent(new PortSendEvent(deviceName, raw, raw.Length));
    }

    /// <summary>
    /// Builds the same frame as SendPackage. The port name goes into the PortSendEvent's DeviceName
    /// field, so the event id is still CMD_PACKAGE_SEND.
    /// </summary>
    public static void SendPackageByPortName(string PortName, ushort cmd_id, ushort seq,
                                              byte[] data,
                                              int data_len,
                                              module_property_t receiver)
    {
        //帧头的大小
        int headerLen = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));
        //数据段的大小
        if (data != null && data_len > 0)
        {
            headerLen += data_len;
        }

        //整帧包的长度
        byte[] raw = new byte[headerLen];

        CommonHeader_V3 com_header = new CommonHeader_V3();

        com_header.cmd_Id = cmd_id;
        com_header.hdr_flag = System.Convert.ToByte('Z');
        com_header.length = System.Convert.ToUInt16(data_len);
        com_header.receiver = receiver;

        module_property_t mo = new module_property_t()
        {
            type = DataDef.RobotType.ALL,
            id = 0x00
        };
        com_header.robot = mo;

        module_property_t snder = new module_property_t
        {
            type = DataDef.SubModuleType.UPPER_LAYER,
            id = (byte)DataDef.MOUDLE_ID.UPPER_LAYER
        };
        com_header.sender = snder;
        com_header.seq_num = seq;
        // Computer the crc8
        byte[] HeaderByteData = Utility.StrcutToBytes(com_header);
        byte crc8 = CRCCheck.GetCRC8(HeaderByteData, Marshal.SizeOf(com_header) - 1);
        com_header.crc8 = crc8;

        // Get the header again
        HeaderByteData = Utility.StrcutToBytes(com_header);

        HeaderByteData.CopyTo(raw, 0);

        if (data != null && data_len > 0)
        {
            data.CopyTo(raw, HeaderByteData.Length);
        }

        // Compute the crc16
        ushort crc16 = CRCCheck.GetCRC16(raw, headerLen - 2);
        raw[headerLen - 2] = (byte)(crc16 & 0xFF);
        raw[headerLen - 1] = (byte)((crc16 >> 8) & 0xFF);

        var sev = ServiceManager.Instance.m_svcArr[ID.SERVICE.COM];
        sev.PostEvent(new PortSendEvent(PortName, raw, raw.Length));
    }



    /// <summary>
    /// Builds the query frame with no payload, length 0 and sequence 0, sent from the upper layer
    /// to an unknown module type and id on all robots. It returns the frame without posting it.
    /// </summary>
    public static byte[] CommonCheckDevicePackage()
    {
        module_property_t receivevr = new module_property_t() { type=DataDef.SubModuleType.UNKNOW, id=DataDef.SubModuleID.UNKNOW};
        //帧头的大小
        int headerLen = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));

        //整帧包的长度
        byte[] raw = new byte[headerLen];

        CommonHeader_V3 com_header = new CommonHeader_V3();

        com_header.cmd_Id = ProtocolCommand.CMD_ID_QUERY_DEVICE_INFO;
        com_header.hdr_flag = System.Convert.ToByte('Z');
        com_header.length = 0;
        com_header.receiver = receivevr;

        module_property_t mo = new module_property_t()
        {
            type = DataDef.RobotType.ALL,
            id = DataDef.RobotID.ALL
        };
        com_header.robot = mo;

        module_property_t snder = new module_property_t
        {
            type = DataDef.SubModuleType.UPPER_LAYER,
            id = (byte)DataDef.MOUDLE_ID.UPPER_LAYER
        };
        com_header.sender = snder;
        com_header.seq_num = 0x00;
        // Computer the crc8
        byte[] HeaderByteData = Utility.StrcutToBytes(com_header);
        byte crc8 = CRCCheck.GetCRC8(HeaderByteData, Marshal.SizeOf(com_header) - 1);
        com_header.crc8 = crc8;

        // Get the header again
        HeaderByteData = Utility.StrcutToBytes(com_header);

        HeaderByteData.CopyTo(raw, 0);

        // Compute the crc16
        ushort crc16 = CRCCheck.GetCRC16(raw, headerLen - 2);
        raw[headerLen - 2] = (byte)(crc16 & 0xFF);
        raw[headerLen - 1] = (byte)((crc16 >> 8) & 0xFF);

        return raw;
    }

}
