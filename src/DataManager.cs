/*
 * Holds one shared store of device data that DeviceManager fills from parsed replies and that
 * other code reads. The fields are grouped by reply: device info, motor basic, advanced and
 * periodic values, and UWB position, anchor and acknowledgement data. Most groups carry a DateTime
 * that is set when their reply arrives, so readers can tell when the values last changed. The
 * motor speed curve is kept in a bounded queue through updateQue. ProductInfomation and
 * UWBLableData are plain holders, and the DataManager instance is created lazily on first access
 * to Instance.
 */
using System;
using System.Collections.Generic;
using RobotAssistant;

public class DataManager
{
    #region Public Variables
    public Dictionary<string, float> dicProgeress;
    /// <summary>
    /// Keyed by device name. DeviceManager adds a device's CPU id only on its first info reply, so
    /// later replies leave the stored array unchanged.
    /// </summary>
    public Dictionary<string, byte[]> DicDeviceIDs;
    public string FirmwarePath;
    public byte DeviceID;
    public ProductInfomation ProductInfo;
    public const string AppID = "roboassistant";
    public const string AppVersion = "1.0.0.20";

    public const string MotorProductID = "motor";
    public const string MotorProductVersion = "0.0.0.0";

    public const string UWBProductID = "uwb";
    public const string UWBProductVersion = "0.0.0.0";

    public const string RefereeProductID = "referee";
    public const string RefereeProductVersion = "0.0.0.0";

    public ProductAndFirmwareInfo FirmwareConfigObj;
    public DateTime FirmwareConfigObjExistTime;
    public byte[] BytesFirmware;
    public LocalConfigEntity LocalCfgEntity;
    public bool BTestFlag = false;


    public const string FirmwareName = "firmware.bin.enc";
    public const string FirmwareFolderName = "firmwares";
    //DataExchange
    #region 模块共用 公共属性

    public DateTime CheckTime;
    public uint Loader_version;
    public uint App_version;
    public robot_property_t Commom_Robot;
    #endregion
    #region 模块共用属性
    /// <summary>
    /// Twelve bytes shared by the motor and UWB info replies, which both copy their device id in at
    /// offset 0, so the last reply to arrive wins.
    /// </summary>
    public byte[] Cpu_id = new byte[12];
    #endregion
    #region 电调反馈基本参数
    public int ProgressValue;
    public bool UpdateRes;
    public DateTime BasicCheckTime;
    public byte bsDeviceCode;
    public byte bsDeviceid;
    public byte bsPwm_model;
    public ushort bsPwm_SpeedP;
    public ushort bsPwm_SpeedI;
    public ushort bsPwm_UserMaxSpeed;
    public byte bsBasicRecode;
    #endregion
    #region 电调反馈高级参数
    public DateTime AdvanceCheckTime;
    public ushort adVlimit;
    public ushort adElimit;
    public ushort adSlimit;
    public byte adDeviceId;
    #endregion
    #region 电调周期数据交换
    public DateTime DataExchangeTime;
    public ushort edVoltage;
    public short edEcurrent;
    public short edSpeed;
    public byte edDtTemp;
    public byte edMotorTemp;
    public byte edRecode;
    public byte edDeviceid;
    public byte AdvanceParaSetRecode;
    public byte BaseParaSetRecode;
    /// <summary>
    /// The constructor argument is only an initial capacity; the 500-entry limit is enforced by
    /// updateQue, not by the Queue itself.
    /// </summary>
    public Queue<int> edQuepoints = new Queue<int>(500);//电机的转速曲线，最大500个数据，先进先出，FIFO
    #endregion
    #region UWB 获取模组的位置坐标YAW
    public byte UWBType;
    public byte UWBID;
    public DateTime modTime;
    public short modInfoX;/*x cm*/
    public short modInfoY;/*y cm*/
    public short modInfoZ;/*reservered*/
    public ushort modInfoYaw;/*回来的是角度 0.01°*/
    public short[] modInfoDist;
    public short modInfoErrMask;
    public short modInfoReserved;
    #endregion
    #region UWB 获取锚点坐标
    public DateTime anchTime;
    public byte anchId;
    public short anchX;/*cm*/
    public short anchY;/*cm*/
    public short anchZ;/*cm*/
    #endregion
    #region 设置UWB锚点坐标
    public DateTime SetAnchAckTime;
    public ushort SetAnchAck;
    #endregion

    #region 校准
    public DateTime SetCalibAckTime;
    public ushort SetCalibAck;
    #endregion
    #region 设置工作模式
    public DateTime SetWorkModeAckTime;
    public ushort SetWorkModeAck;
    #endregion
    public UWBLableData UwbPosInLable = new UWBLableData();
    #endregion
    /// <summary>
    /// contruction
    /// </summary>
    private DataManager()
    {
        // Only these three are created here; other reference fields such as FirmwareConfigObj and
        // LocalCfgEntity start out null.
        dicProgeress = new Dictionary<string, float>();
        DicDeviceIDs = new Dictionary<string, byte[]>();
        ProductInfo = new ProductInfomation();
    }
    private static DataManager m_instance;
    public static DataManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new DataManager();
            }
            return m_instance;
        }

    }
    /// <summary>
    /// Keeps at most 500 speed samples. At 500 the oldest sample is dropped before the new one is
    /// added, so the count stays at 500 and the order stays oldest first.
    /// </summary>
    public void updateQue(int val)
    {
        if (edQuepoints.Count >= 500)
        {
            edQuepoints.Dequeue();
        }
        edQuepoints.Enqueue(val);
    }

}
public class UWBLableData
{
    //UI显示的位置信息
    public int BstClickId = 0;    //当前选中获取位置信息的基站号
    public int x = 0;
    public int y = 0;
    public int z = 0;
    public int du = 0;
}

public class ProductInfomation
{
    public uint LoadVersion;
    public uint AppVersion;
    public string ProductName;
    public string ProductID;
    public string ProductVersion;
    public byte ProductType;
    public byte SubModuleType;
    public byte SubModuleID;
    /// <summary>
    /// Same 12-byte size as Cpu_id; info replies copy the device id into it at offset 0.
    /// </summary>
    public byte[] CpuID = new byte[12];

    public ProductInfomation()
    {

    }
}
