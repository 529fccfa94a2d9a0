/*
 * Defines the numeric event ids and the BaseEvent class that every queued event derives from. Each
 * message has its own event class carrying its data in public fields, and several enums and
 * constants reuse those ids and the ServiceManager slot numbers. Each event constructor sets id,
 * which BaseService uses both to index its handler array and to detect the quit event, so every id
 * must stay below MAX_EVENTID (1000). No two id constants share a value.
 */
using System.Collections.Concurrent;
using PelsaNoAssistant;

// 定义系统中的事件

public class EventID
{
    ///退出系统
    public const int CMD_QUIT_SERVICE = 0;
    ///请求登录
    public const int REQ_LOGIN = 1;
    ///登录返回
    public const int ACK_LOGIN = 2;

    ///串口设备连接
    public const int CMD_SERIALPORT_CONNECT = 3;

    /// <summary>
    /// Ids 0 to 7 cover quit, login, and the serial port connect, disconnect, send, receive and
    /// state events.
    /// </summary>
    public const int CMD_SERIALPORT_DISCONNECT = 4;

    ///串口数据发送
    public const int CMD_SERIALPORT_SEND = 5;
    ///串口数据接收
    public const int CMD_SERIALPORT_RECEIVE = 6;
    ///串口服务状态改变事件，eg. 可用串口列表，串口状态
    public const int CMD_SERIALPORT_STATE = 7;

    ///跳转到具体内容页面
    public const int CMD_STEPINTO_CONTENTPAGE = 50;

    ///发送打包指定端口名字的数据
    public const int CMD_PACKAGE_SEND_BY_COM = 96;
    //新设备到达事件
    public const int CMD_NEWDEVICE_ARRIVAL = 97;
    //串口有数据进来以后分析打包事件
    public const int CMD_PACKAGE_RECEIVED = 98;
    //打包发送
    public const int CMD_PACKAGE_SEND = 99;
    //发送删除connect按钮事件
    public const int CMD_PORT_REMOVE = 100;
    //新串口连接进入事件
    public const int CMD_PORT_ARRIVE = 101;
    //更新请求事件
    public const int CMD_UPDATE_REQ = 102;
    //更新应答事件
    public const int CMD_UPDATE_ACK = 103;
    //更新结果事件
    public const int CMD_UPDATE_RES = 104;

    /// <summary>
    /// Each download request is followed by a completion id one higher: 110/111 for product config,
    /// 112/113 for firmware, 114/115 for the app config.
    /// </summary>
    public const int CMD_CONFIG_DOWNLOAD = 110;    //下载产品配置事件

    public const int CMD_CONFIG_DOWNLOADED = 111;    //下载好产品配置事件

    public const int CMD_FIRMWARE_DOWNLOAD = 112;   //下载产品固件
    public const int CMD_FIRMWARE_DOWNLOADED = 113;   //下载好产品固件
    public const int CMD_APPCONOFIG_DOWNLOAD = 114;    //下载产品程序升级配置事件
    public const int CMD_APPCONOFIG_DOWNLOADED = 115;   //下载好产品程序升级配置

    //电机量产特殊事件
    public const int CMD_MOTOR_DEVICE_INFO = 0x80;
    /// <summary>
    /// 0x80 to 0x85 are 128 to 133. 0x80 to 0x83 equal the ProtocolCommand ids for device info and
    /// for upgrade start, data and end.
    /// </summary>
    public const int CMD_MOTOR_UPDATE_START = 0x81;
    public const int CMD_MOTOR_UPDATE_DATA = 0x82;
    public const int CMD_MOTOR_UPDATE_END = 0x83;

    public const int CMD_MOTOR_UPDATE_ACK = 0x84;
    
    public const int CMD_MOTOR_BASESET_ACK = 0x85;

    /// <summary>
    /// 0x188 to 0x198 are 392 to 408, inside the handler array's 1000 slots.
    /// </summary>
    public const int CMD_LOSTCONNECT = 0x188;
    public const int CMD_CHECK_SERIALPORT = 0x189;
    public const int CMD_BACKTODEVICEPAGE = 0x190;
    public const int CMD_BACKTOHOME = 0x191;
    public const int CMD_CLOSELOSTCONNECTWINDOW = 0x192;
    public const int CMD_LEGALPORTS = 0x193;
    public const int CMD_ASKLEGALPORTS = 0x194;
    public const int CMD_TELLCURRENTDEVICE = 0x195;
    public const int CMD_TELLPORTCHANGEDTOUI = 0x196;
    public const int CMD_NOTIFYDEVICEPAGE = 0x197;
    public const int CMD_UPDATE_CANCLE = 0x198;

    // 打包模块参数信息
    public const int CMD_MODULEITEM_OBJECT = 512;

    // 界面控制
    public const int CMD_NAVIGATE_PAGE = 513;

    //Rfid
    public const int CMD_RFID_READ = 514;


    //用来测试事件
    public const int CMD_TEST = 0x300;

    //最大事件ID号
    public const int MAX_EVENTID = 1000;
}

/****************************
 * 事件定义
 * 由于所有事件都是通过统一队列进行传递
 * 所以每个事件具体对象都需要有ID
 ****************************/

// 基类,所有其他的事件都派生此类
public abstract class BaseEvent
{
    /// <summary>
    /// This is the only routing key. A subclass that never sets it keeps 0, which is
    /// CMD_QUIT_SERVICE and ends BaseService.Run.
    /// </summary>
    public int id;  // 事件ID
}

/// <summary>
/// 退出系统事件
/// </summary>
public class QuitEvent : BaseEvent
{
    public QuitEvent()
    {
        // BaseService.Run breaks on this id before dispatch, so handlers registered for id 0 never
        // run.
        id = EventID.CMD_QUIT_SERVICE;
    }
}

/// <summary>
/// 测试事件
/// </summary>
public class TestEvent : BaseEvent
{
    public TestEvent()
    {
        // 0x300 is 768, below MAX_EVENTID.
        id = EventID.CMD_TEST;
    }
}
/// <summary>
/// 请求登录
/// </summary>
public class LoginReqEvent : BaseEvent
{
    public LoginReqEvent()
    {
        // Login request and reply use ids 1 and 2 and carry no data.
        id = EventID.REQ_LOGIN;
    }
}
/// <summary>
/// 登录回复
/// </summary>
public class LoginAckEvent : BaseEvent
{
    public LoginAckEvent()
    {
        id = EventID.ACK_LOGIN;
    }
}
/// <summary>
/// 掉线事件
/// </summary>
public class LostConnectEvent : BaseEvent
{
    public LostConnectEvent()
    {
        id = EventID.CMD_LOSTCONNECT;
    }
}
/// <summary>
/// 返回主页事件
/// </summary>
public class BackToHomeEvent : BaseEvent
{
    public BackToHomeEvent()
    {
        id = EventID.CMD_BACKTOHOME;
    }
}
/// <summary>
/// 返回设备页面事件
/// </summary>
public class BackToDevicePageEvent : BaseEvent
{
    public BackToDevicePageEvent()
    {
        id = EventID.CMD_BACKTODEVICEPAGE;
    }
}
/// <summary>
/// 关闭掉线界面事件
/// </summary>
public class CloseLostConnectWindowEvent : BaseEvent
{
    public CloseLostConnectWindowEvent()
    {
        id = EventID.CMD_CLOSELOSTCONNECTWINDOW;
    }
}
/// <summary>
/// 持续发送合法端口事件，用于在端口错误页面持续发送合法端口给串口服务
/// </summary>
public class LegalPortsEvent : BaseEvent
{
    public string[] LegalDeviceName;
    public LegalPortsEvent(string[] legaldevicename)
    {
        id = EventID.CMD_LEGALPORTS;
        // The array is stored by reference, as in the other events that carry arrays.
        LegalDeviceName = legaldevicename;
    }
}
/// <summary>
/// 将当前设备名告诉串口类
/// </summary>
public class TellCurrentDeviceEvent : BaseEvent
{
    public string CurrentDevice;
    public TellCurrentDeviceEvent(string currentdevice)
    {
        id = EventID.CMD_TELLCURRENTDEVICE;
        CurrentDevice = currentdevice;
    }
}
/// <summary>
/// Shell中端口发生变化所需处理事件
/// </summary>
public class TellPortChangedToUIEvent : BaseEvent
{
    public int Signal;
    public string DeviceName;
    public TellPortChangedToUIEvent(int signal,string devicename=null)
    {
        // DeviceName defaults to null here, while the port arrive and remove events default it to
        // an empty string.
        id = EventID.CMD_TELLPORTCHANGEDTOUI;
        Signal = signal;
        DeviceName = devicename;
    }
}
/// <summary>
/// 通知设备页面
/// </summary>
public class NotifyDevicePageEvent : BaseEvent
{
    public string[] LegalDevices;
    public NotifyDevicePageEvent(string[] legaldevices)
    {
        // Id 0x197 (407), the value EVENT_TYPE.NOTIFY_DEVICE_PAGE_EVT aliases.
        id = EventID.CMD_NOTIFYDEVICEPAGE;
        LegalDevices = legaldevices;
    }
}
/// <summary>
/// 取消自动升级事件
/// </summary>
public class UpdateCancleEvent : BaseEvent
{
    public UpdateCancleEvent()
    {
        // Id 0x198 (408), the value MainEventType.DEVICE_UPGRADE_CANCLE aliases.
        id = EventID.CMD_UPDATE_CANCLE;
    }
}
/// <summary>
/// 切换页面事件
/// </summary>
public class NavigatePageEvent : BaseEvent
{
    public int PageIndex;
    public ModuleItem Moduleitem;
    public NavigatePageEvent(int index, ModuleItem moduleitem=null)
    {
        id = EventID.CMD_NAVIGATE_PAGE;
        PageIndex = index;
        // Moduleitem stays null unless one is passed.
        Moduleitem = moduleitem;
    }
}

/// <summary>
/// 跳转到具体设备内容页面事件
/// </summary>
public class StepIntoContentPageEvent : BaseEvent
{
    public string deviceName;
    public StepIntoContentPageEvent(string name)
    {
        deviceName = name;
        id = EventID.CMD_STEPINTO_CONTENTPAGE;
    }
}
/// <summary>
/// 串口连接事件
/// </summary>
public class SerialPortConnectEvent : BaseEvent
{
    public string DeviceName;
    public string PortName;
    public SerialPortConnectEvent(string name ,string _ComNum)
    {
        // The first argument becomes DeviceName and the second becomes PortName.
        id = EventID.CMD_SERIALPORT_CONNECT;
        DeviceName = name;
        PortName = _ComNum;
    }
}
/// <summary>
/// 串口断开连接事件
/// </summary>
public class SerialPortDisConnectEvent : BaseEvent
{
    public string devicename;
    public SerialPortDisConnectEvent(string name)
    {
        id = EventID.CMD_SERIALPORT_DISCONNECT;
        devicename = name;
    }
}


public class SerialPortStateEvent : BaseEvent
{
    public bool bstate;
    public SerialPortStateEvent(bool state)
    {
        bstate = state;
        // Id 7, carrying only a single on/off flag.
        id = EventID.CMD_SERIALPORT_STATE;
    }
}

// 串口的事件
public class PortArriveEvent : BaseEvent
{
    public string PortName; //串口新到达端口名,和设备名
    public string DeviceName;
    public PortArriveEvent(string pname, string dname="") //串口信息描述，较为复杂 字节长度从4字节到 40多字节
    {
        PortName = pname;
        // An omitted device name is stored as "", not null.
        DeviceName = dname;
        id = EventID.CMD_PORT_ARRIVE;
    }
}

public class PortRemoveEvent : BaseEvent
{
    public string PortName;//串口移除端口名,或者说设备名:eg ttyAMA1
    public string DeviceName;
    public PortRemoveEvent(string _pname,string dname="")
    {
        PortName = _pname;
        DeviceName = dname;
        id = EventID.CMD_PORT_REMOVE;
    }
}

/// <summary>
/// 串口发送事件
/// </summary>
public class PortSendEvent : BaseEvent
{
    public string DeviceName;
    public byte[] data;
    public int len;
    public PortSendEvent(string _name, byte[] _data, int _len)
    {
        // Id 99, CMD_PACKAGE_SEND. len is stored apart from data, and ProtocalManager passes the
        // full frame length.
        id = EventID.CMD_PACKAGE_SEND;
        DeviceName = _name;
        data = _data;
        len = _len;
    }
}

/// <summary>
/// 向指定端口发送数据
/// </summary>
public class PortSendAccordPortNameEvent : BaseEvent
{
    public string PortName;
    public byte[] data;
    public int len;
    public PortSendAccordPortNameEvent(string _com, byte[] _data, int _len)
    {
        // Id 96 differs from PortSendEvent's 99, so handlers registered for one never receive the
        // other.
        id = EventID.CMD_PACKAGE_SEND_BY_COM;
        PortName = _com;
        data = _data;
        len = _len;
    }
}

/// <summary>
/// 串口打包完成事件
/// </summary>
public class PackageReceivedEvent : BaseEvent
{
    /// <summary>
    /// Static copy of the id that this constructor assigns, readable without an instance.
    /// </summary>
    public const int EVENT_ID = EventID.CMD_PACKAGE_RECEIVED;
    public string DeviceName;
    public byte[] data;
    public int len;
    public PackageReceivedEvent(string _devicename, byte[] _data, int _len)
    {
        id = EventID.CMD_PACKAGE_RECEIVED;
        DeviceName = _devicename;
        data = _data;
        len = _len;
    }
}

/// <summary>
/// 升级包应答数据的事件
/// </summary>
public class UpdatePackageAckEvent : BaseEvent
{
    public string deviceName;
    public byte[] package;
    public UpdatePackageAckEvent(string _name, byte[] _p)
    {
        // Id 0x84 (132), the same value MainEventType.DEVICE_UPGRADE_RES reuses.
        id = EventID.CMD_MOTOR_UPDATE_ACK;
        deviceName = _name;
        package = _p;
    }
}
public class MotorBaseSetAckEvent : BaseEvent
{
    public string AckType;
    public int Ack;
    public MotorBaseSetAckEvent(string type,int ack)
    {
        id = EventID.CMD_MOTOR_BASESET_ACK;
        AckType = type;
        Ack = ack;
    }
}

public class NewDeviceArrivalEvent : BaseEvent
{
    public string deviceName;
    public NewDeviceArrivalEvent(string _name)
    {
        id = EventID.CMD_NEWDEVICE_ARRIVAL;
        // Id 97, carrying only the device name.
        deviceName = _name;
    }
}
/// <summary>
/// 升级请求
/// </summary>
public class DeviceUpdateReqEvent : BaseEvent
{
    public string ModuleName;
    public string bin_path;
    public byte[] deviceid;
    public byte ModuleId;
    public robot_property_t robot;
    public DeviceUpdateReqEvent(string name, string path, byte[] _deviceid, robot_property_t _robot, byte moduleid=0)
    {
        id = EventID.CMD_UPDATE_REQ;
        ModuleName = name;
        bin_path = path;
        deviceid = _deviceid;
        // ModuleId defaults to 0; UpdageManager.UpdateDevice passes its receiverId here.
        ModuleId = moduleid;
        robot = _robot;
    }
}

/// <summary>
/// 合法端口事件
/// </summary>
public class AskLegalPortsEvent : BaseEvent
{
    public string[] LegalDevices;
    public AskLegalPortsEvent(string[] legaldevices)
    {
        // Id 0x194 (404), the value EVENT_TYPE.ASK_LEGAL_PORT_EVT aliases.
        id = EventID.CMD_ASKLEGALPORTS;
        LegalDevices = legaldevices;
    }
}

/// <summary>
/// 升级应答事件
/// </summary>
public class DeviceUpdateAckEvent : BaseEvent
{
    public string ModuleName;
    public float updateProgress;
    public byte recode;
    public byte ModuleId;
    public DeviceUpdateAckEvent(string modulename, float progress, byte _recode, byte moduleid=0)
    {
        // UpdageManager.OnDeviceUpdateAck copies updateProgress into DataManager only when recode
        // is 0.
        id = EventID.CMD_UPDATE_ACK;

        ModuleName = modulename;
        updateProgress = progress;
        recode = _recode;
        ModuleId = moduleid;
    }
}

#region 事件和服务编号
/// <summary>
/// Members take EventID values, so casting one to int gives the id; for example,
/// (int)MainEventType.TEST is 768.
/// </summary>
public enum MainEventType
{
    DEVICE_UPGRADE = EventID.CMD_UPDATE_REQ,
    /// <summary>
    /// Aliases CMD_MOTOR_UPDATE_ACK (0x84), not CMD_UPDATE_RES.
    /// </summary>
    DEVICE_UPGRADE_RES = EventID.CMD_MOTOR_UPDATE_ACK,
    PORT_ARRIVE = EventID.CMD_PORT_ARRIVE,
    PORT_REMOVE = EventID.CMD_PORT_REMOVE,
    DEVICE_UPGRADE_CANCLE = EventID.CMD_UPDATE_CANCLE,
    TEST = EventID.CMD_TEST,
}

public enum EVENT_TYPE
{
    ASK_LEGAL_PORT_EVT = EventID.CMD_ASKLEGALPORTS,
    NOTIFY_DEVICE_PAGE_EVT = EventID.CMD_NOTIFYDEVICEPAGE,
}

public enum MsgIDDataCollect
{
    RFIDReadEvent = EventID.CMD_RFID_READ,
}

public static class MainThreadEventId
{
    /// <summary>
    /// OnData is the update-ack id 103, which UpdageManager subscribes to for progress.
    /// </summary>
    public const int OnData = EventID.CMD_UPDATE_ACK;
    public const int OnUpdateDevice = EventID.CMD_UPDATE_RES;
    public const int OnFirmwareCfgDn = EventID.CMD_CONFIG_DOWNLOADED;
}

public static class Currentpage
{
    public const int MotorSet = 1;
}

/// <summary>
/// RefereeUpdatePage opens the RFID settings on 1 (Currentpage.MotorSet) and closes them on 0.
/// </summary>
public enum MsgNavigatePage
{
    MsgNavigateToRfidPage = 0,
}

/// <summary>
/// In the order of RefereeSetPage's card combo.
/// </summary>
public enum RFIDCardType
{
    /// <summary>
    /// Numbering starts at 1, so the seven cards run from 1 to 7 and FUNCTIONCARD is 7.
    /// </summary>
    BLOODCARD = 1,
    ATTACKCARD,
    DEFENDCARD,
    POWERCARD,
    SHOOTSPEEDCARD,
    SHOOTFREQCARD,
    FUNCTIONCARD,
}

public enum ShowInfoType
{
    /// <summary>
    /// Takes Shell.Level_Error's value, so that member must be an integer constant.
    /// </summary>
    INF_ERROR = Shell.Level_Error,
}

public enum ErrorCode
{
    OK = 0,
    ERROR_FAILED = 1,
}

/// <summary>
/// Slots of ServiceManager.m_svcArr.
/// </summary>
public class ID
{
    public class SERVICE
    {
        /// <summary>
        /// Slot 5. ServiceType.SERIAL_CLIENT and SERVICE_ID.MAIN_THREAD both resolve to it, and
        /// ProtocalManager posts frames there.
        /// </summary>
        public const int COM = 5;
    }
}

public enum ServiceType
{
    SERIAL_CLIENT = ID.SERVICE.COM,
}

/// <summary>
/// The events posted to MAIN_THREAD (TellCurrentDeviceEvent, AskLegalPortsEvent) are for the
/// serial service.
/// </summary>
public enum SERVICE_ID
{
    MAIN_THREAD = ID.SERVICE.COM,
}

public enum System_svc
{
    /// <summary>
    /// Slot 6, where UpdageManager posts update requests; the download requests go to the literal
    /// slot 8 instead.
    /// </summary>
    UpdateSvc = 6,
}
#endregion

/// <summary>
/// 模块信息（设备信息查询的应答）
/// </summary>
public class ModuleItemObjectEvent : BaseEvent
{
    public ModuleItem ModuleItem;
    public string ModuleName;
    public ModuleItemObjectEvent(ModuleItem item, string name)
    {
        // Id 512; the item is stored by reference.
        id = EventID.CMD_MODULEITEM_OBJECT;
        ModuleItem = item;
        ModuleName = name;
    }
}

/// <summary>
/// RFID读卡结果
/// </summary>
public class RFIDReadInfoEvent : BaseEvent
{
    public RFID_data_t arryinfo;
    public Cmodule_property module;
    public RFIDReadInfoEvent(RFID_data_t _arryinfo, Cmodule_property _module)
    {
        // Event id 514, which MsgIDDataCollect.RFIDReadEvent aliases. It is separate from the
        // protocol read command 0x1604 in RFID_Protocal_Command.
        id = EventID.CMD_RFID_READ;
        arryinfo = _arryinfo;
        module = _module;
    }
}

/// <summary>
/// 升级结果, Result 0 is success, 238 no answer, anything else the device's code.
/// </summary>
public class DeviceUpdateRESEvent : BaseEvent
{
    public int Result;
    public string ModuleName;
    public byte ModuleId;
    public DeviceUpdateRESEvent(int result, string modulename, byte moduleid)
    {
        // Id 104, the value MainThreadEventId.OnUpdateDevice names.
        id = EventID.CMD_UPDATE_RES;
        Result = result;
        ModuleName = modulename;
        ModuleId = moduleid;
    }
}

/// <summary>
/// 下载产品配置; strxml, when not null, is parsed instead of downloading.
/// </summary>
public class ConfigDownloadEvent : BaseEvent
{
    public string ProductId;
    public string ProductVersion;
    public string StrXml;
    public ConfigDownloadEvent(string productid, string productversion, string strxml)
    {
        id = EventID.CMD_CONFIG_DOWNLOAD;
        ProductId = productid;
        ProductVersion = productversion;
        // UpdageManager.GetProductConfig always passes null here.
        StrXml = strxml;
    }
}

/// <summary>
/// 产品配置已下载, null when the download or parse failed.
/// </summary>
public class ConfigDownloadedEvent : BaseEvent
{
    public ProductAndFirmwareInfo ProductCfgObj;
    public ConfigDownloadedEvent(ProductAndFirmwareInfo cfg)
    {
        id = EventID.CMD_CONFIG_DOWNLOADED;
        // UpdageManager.OnGetConfig stores this object in DataManager even when it is null.
        ProductCfgObj = cfg;
    }
}

public class AppConfigDownloadEvent : BaseEvent
{
    public string AppId;
    public string AppVersion;
    public AppConfigDownloadEvent(string appid, string appversion)
    {
        id = EventID.CMD_APPCONOFIG_DOWNLOAD;
        AppId = appid;
        AppVersion = appversion;
    }
}

public class AppConfigDownloadedEvent : BaseEvent
{
    public string ModuleVersion;
    public AppConfigDownloadedEvent(string moduleversion)
    {
        id = EventID.CMD_APPCONOFIG_DOWNLOADED;
        // A null version makes SoftUpdateManager.OnAppConfigDownLoadedEvent return without acting;
        // any other value is compared with DataManager.AppVersion.
        ModuleVersion = moduleversion;
    }
}

public class FirmwareDownloadEvent : BaseEvent
{
    public string ProductVersion;
    public string ProductId;
    public string ModuleVersion;
    public string ModuleId;
    /// <summary>
    /// Version comes before id in the parameters, and UpdageManager.GetProductFirmware passes them
    /// in that order.
    /// </summary>
    public FirmwareDownloadEvent(string productversion, string productid, string moduleversion, string moduleid)
    {
        id = EventID.CMD_FIRMWARE_DOWNLOAD;
        ProductVersion = productversion;
        ProductId = productid;
        ModuleVersion = moduleversion;
        ModuleId = moduleid;
    }
}

/// <summary>
/// FirmwareCache is null when the download failed; LocalName names the file under firmwares/,
/// null for firmware.bin.enc.
/// </summary>
public class FirmwareDownloadedEvent : BaseEvent
{
    public byte[] FirmwareCache;
    public string LocalName;
    public FirmwareDownloadedEvent(byte[] cache, string localname)
    {
        id = EventID.CMD_FIRMWARE_DOWNLOADED;
        FirmwareCache = cache;
        // UpdageManager.OnGetFirmware ignores the event when FirmwareCache is null.
        LocalName = localname;
    }
}
