/*
 * Sends framed commands to the motor, UWB and referee modules and turns their replies into shared
 * state and events. Each public request method fills a payload struct, picks a receiver module and
 * hands both to SendPackage. SendPackage builds the header, the payload and two CRCs and posts the
 * bytes to the COM entry of ServiceManager's service array. Replies return as PackageReceivedEvent
 * through MainThreadEventCenter, which calls OnParsePackage on whichever thread runs its Run loop.
 * OnParsePackage writes motor and UWB results into DataManager and posts ModuleItem and RFID
 * events, while port-change events keep a per-device presence map that bExist reads under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PelsaNoAssistant;

using Debug=System.Diagnostics.Debug;

public class DeviceManager
{
    #region Public Interface
    /// <summary>
    /// 返回当前设备是否存在
    /// </summary>
    public bool bExist(string name)
    {
        // Reads here and writes in OnPortChanged both take objLock, so a lookup never sees the
        // dictionary in the middle of an update.
        lock(objLock)
        {
            if (m_dicState.ContainsKey(name))
            {
                return m_dicState[name];
            }

            // A device that no port-change event has reported counts as absent, the same as one
            // whose last signal was not 1.
            return false;
        }
    }
    #endregion

    #region Singeleton
    /// <summary>
    /// constructor
    /// </summary>
    private DeviceManager()
    {
        Shell.WriteLine(Shell.Level_Suc, "DeviceManager Start Initial !");
        m_dicState = new Dictionary<string, bool>();
        this.objLock = new object();

        // Cached so that OnParsePackage writes into the same DataManager object that every other
        // reader uses.
        this.m_data = DataManager.Instance;
        // Init runs last because the handlers it registers use m_dicState, objLock and m_data once
        // events are dispatched.
        Init();
    }

    private static DeviceManager m_instance;

    public static DeviceManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                // Construction also registers the packet and port handlers. Events dequeued before
                // the first read of Instance find no handler and are skipped by
                // MainThreadEventCenter.
                m_instance = new DeviceManager();
            }
            return m_instance;
        }   
    }    
    #endregion



    #region helper and core func
    /// <summary>
    /// init 
    /// </summary>
    private void Init()
    {
        // MainThreadEventCenter combines delegates for each event id instead of replacing them,
        // and stores them in a 1000-slot array, so each id must be below 1000.
        MainThreadEventCenter.Instance.AddEvent(PackageReceivedEvent.EVENT_ID, new Action<PackageReceivedEvent>(OnParsePackage));
        MainThreadEventCenter.Instance.AddEvent(EventID.CMD_TELLPORTCHANGEDTOUI, new Action<TellPortChangedToUIEvent>(OnPortChanged));
    }

    /// <summary>
    /// Records arrival (1) and removal (0) of a device for bExist.
    /// </summary>
    private void OnPortChanged(TellPortChangedToUIEvent ev)
    {
        lock (objLock)
        {
            // Any Signal other than 1 marks the device absent; a repeated arrival just writes true
            // again.
            m_dicState[ev.DeviceName] = ev.Signal == 1;
        }
    }
    #endregion

    #region command only not event
    /// <summary>
    /// start check  information
    /// </summary>
    public void CheckAllDeviceInfo(string deviceName)
    {
        // The receiver is left as UNKNOW type and id; the target device is chosen only by
        // deviceName, which is passed through to the PortSendEvent.
        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.UNKNOW;
        receiver.id = DataDef.SubModuleID.UNKNOW;

        // The reply is decoded under QUERY_DEVICE_INFO in whichever OnParsePackage branch matches
        // the name it arrives on.
        SendPackage(deviceName, DataDef.Command.QUERY_DEVICE_INFO, 0, null, 0, receiver);
    }

    /// <summary>
    /// data exchange
    /// </summary>
    public void DataExchange(byte device_id, byte ctl_model, short signal)
    {   
        // Sent under DATA_EXCHANGE. The reply refreshes the ed* fields in DataManager and appends
        // the reported speed to the curve queue.
        motor_data_exchage_request_t req = new motor_data_exchage_request_t();
        req.dt_id = device_id;
        req.control_model = ctl_model;
        req.model_value = signal;  

        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.DT7;
        // Every motor request in this class targets the DT7 module at LEFT_FRONT; device_id
        // travels only inside the payload.
        receiver.id = DataDef.SubModuleID.LEFT_FRONT;

        var bytes = Utility.StrcutToBytes(req);
        SendPackage(DataDef.DeviceName.MOTOR, DataDef.Command.DATA_EXCHANGE, 0, bytes, bytes.Length, receiver);
    }

    /// <summary>
    /// check motor basic information
    /// </summary>
    public void CheckMotorBasicInfo()
    {
        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.DT7;
        receiver.id = DataDef.SubModuleID.LEFT_FRONT;

        // There is no payload (data is null and the length is 0), so the frame is header plus tail
        // only. The PARAMETER_CHECK reply fills the bs* fields and BasicCheckTime.
        SendPackage(DataDef.DeviceName.MOTOR, DataDef.Command.PARAMETER_CHECK, 0, null, 0, receiver);
    }

    /// <summary>
    /// check motor advance information
    /// </summary>
    public void CheckMotorAdvanceInfo()
    {
        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.DT7;
        receiver.id = DataDef.SubModuleID.LEFT_FRONT;

        // The ADVANCED_CHECK_REQ reply fills adVlimit, adElimit, adSlimit, adDeviceId and
        // AdvanceCheckTime.
        SendPackage(DataDef.DeviceName.MOTOR, DataDef.Command.ADVANCED_CHECK_REQ, 0, null, 0, receiver);
    }

    /// <summary>
    /// set bsic information
    /// </summary>
    public void SetMotorBasicInfo(byte device_id, byte device_code, byte pwm_model, ushort pwm_min, ushort pwm_mid, ushort pwm_max, byte other)
    {
        // The parameters map by position, not by name: device_code goes to dt_rerurndefault,
        // pwm_min, pwm_mid and pwm_max go to speedp, speedi and usermaxspeed, and other goes to
        // setpara.
        motor_basicparam_set_request_t req = new motor_basicparam_set_request_t();
        req.dt_id = device_id;
        req.dt_rerurndefault = device_code;
        req.dt_pwm_model = pwm_model;
        req.dt_pwm_speedp = pwm_min;
        req.dt_pwm_speedi = pwm_mid;
        req.dt_pwm_usermaxspeed = pwm_max;
        req.setpara = other;

        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.DT7;
        receiver.id = DataDef.SubModuleID.LEFT_FRONT;

        var bytes = Utility.StrcutToBytes(req);
        // The ack is parsed under BASICPARAM_SET_REQ. Its recode is stored in BaseParaSetRecode,
        // and a MotorBaseSetAckEvent carrying that recode is posted.
        SendPackage(DataDef.DeviceName.MOTOR, DataDef.Command.BASICPARAM_SET_REQ, 0, bytes, bytes.Length, receiver);
    }

    /// <summary>
    /// set motor advance information
    /// </summary>
    public void SetMotorAdvanceInfo(byte device_id,ushort V_limit,ushort E_limit,ushort Speed_limit)
    {
        // V_limit, E_limit and Speed_limit go to the voltage, current and rotate limit fields, in
        // that order.
        motor_crypticparam_set_request_t req = new motor_crypticparam_set_request_t();
        req.dt_id = device_id;
        req.dt_outvoltage_limit = V_limit;
        req.dt_outecurrent_limit = E_limit;
        req.dt_outrotate_limit = Speed_limit;

        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.DT7;
        receiver.id = DataDef.SubModuleID.LEFT_FRONT;

        var bytes = Utility.StrcutToBytes(req);
        // The ack only sets AdvanceParaSetRecode and writes a log line. No event is posted, so
        // callers must read that field to learn the result.
        SendPackage(DataDef.DeviceName.MOTOR, DataDef.Command.ADVANCED_PARA_SET, 0, bytes, bytes.Length, receiver);
    }


    /// <summary>
    /// 发送底层数据包
    /// </summary>
    private void SendPackage(string deviceName, ushort cmd_id, ushort seq, byte[] data, int data_len, module_property_t receiver, CRobot_property_t robotObj = null)
    {
        // The frame size is header plus tail. Payload bytes are counted only when data is non-null
        // and data_len is positive; for example, a 4-byte payload gives header + 4 + tail.
        int buffer_size = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));
        if (data != null)
        {
            if (data_len <= 0)
            {
                // A non-null array with a non-positive length is dropped, so nothing is copied,
                // yet data_len is still written into the header below.
                data = null;
            }
            else
            {
                buffer_size += data_len;//additional data
            }

        }
        byte[] buffer = new byte[buffer_size];

        CommonHeader_V3 hdr = new CommonHeader_V3();
        hdr.cmd_Id = cmd_id;
        hdr.hdr_flag = (byte)PelsaNo.HdrFlag_e.PROTO_FRAME_DELIMITER;
        // Convert.ToUInt16 throws OverflowException for a negative data_len or one above 65535, so
        // such a call fails before anything is sent.
        hdr.length = Convert.ToUInt16(data_len);

        hdr.receiver = receiver;
        // Without a robot, the frame is addressed to every robot through RobotType.ALL and
        // RobotID.ALL. The RFID requests pass a robot so that its type and id go into the header.
        if (robotObj == null)//控制器模块
        {
            hdr.robot.type = DataDef.RobotType.ALL;
            hdr.robot.id = DataDef.RobotID.ALL;
        }
        else//所有其他模块
        {
            hdr.robot.type = robotObj.type;
            hdr.robot.id = robotObj.id;
        }
        hdr.sender.type = DataDef.SubModuleType.UPPER_LAYER;
        hdr.sender.id = (byte)DataDef.MOUDLE_ID.UPPER_LAYER;//控制器模块
        // Every caller shown passes 0, so all frames carry sequence number 0.
        hdr.seq_num = seq;

        // The CRC8 covers every header byte except the last and is computed while crc8 still holds
        // its default. The header is therefore serialized again below so that the stored bytes
        // include the CRC.
        byte crc8 = CRCCheck.GetCRC8(Utility.StrcutToBytes(hdr), Marshal.SizeOf<CommonHeader_V3>(hdr) - 1);
        hdr.crc8 = crc8;

        byte[] hdrBytes = Utility.StrcutToBytes(hdr);
        hdrBytes.CopyTo(buffer, 0);//header copy

        //head and additional data
        if (data != null)
        {
            // The payload starts right after the header. The whole array is copied, so data_len
            // must equal data.Length for the payload to fit the buffer.
            data.CopyTo(buffer, hdrBytes.Length);
        }

        //add CRC 除结束字节
        ushort crc16 = CRCCheck.GetCRC16(buffer, buffer_size - 2);
        // The CRC16 covers everything except the last two bytes and is stored low byte first:
        // 0x1234 becomes 0x34 followed by 0x12.
        buffer[buffer_size - 2] = (byte)(crc16 & 0xFF);
        buffer[buffer_size - 1] = (byte)((crc16 >> 8) & 0xFF);
        #region  send port data
        // Sending is handed to the service as a PortSendEvent; this method neither waits for
        // delivery nor checks it.
        ServiceManager.Instance.m_svcArr[ID.SERVICE.COM].PostEvent(new PortSendEvent(deviceName, buffer, buffer.Length));
        #endregion
    }



    /// <summary>
    /// bend is the only payload field. The reply under UWB_GET_MODULE_INFO fills the modInfo*
    /// fields and modTime.
    /// </summary>
    public void GetUWBPosYaW(byte bend)//N指定基站
    {
        module_info_req_t req = new module_info_req_t();
        req.bend = bend;

        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.UNKNOW;
        receiver.id = DataDef.SubModuleID.UNKNOW;

        var bytes = Utility.StrcutToBytes(req);
        SendPackage(DataDef.DeviceName.UWB, DataDef.Command.UWB_GET_MODULE_INFO, 0, bytes, bytes.Length, receiver);
    }

    /// <summary>
    /// The ack is parsed as ack_t and sets SetAnchAck and SetAnchAckTime.
    /// </summary>
    public void SetUWBAnchPos(byte anch_id, short x, short y, short z) //坐标（cm）
    {
        set_anch_pos_t req = new set_anch_pos_t();
        req.anch_id = anch_id;
        req.x = x;
        req.y = y;
        req.z = z;
        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.UNKNOW;
        receiver.id = DataDef.SubModuleID.UNKNOW;
        var bytes = Utility.StrcutToBytes(req);
        SendPackage(DataDef.DeviceName.UWB, DataDef.Command.UWB_SET_ANCH_POS, 0, bytes, bytes.Length, receiver);
    }
    /// <summary>
    /// Only anch_id is set, so the coordinate fields go out at their default values. The reply is
    /// decoded with the same struct and fills the anch* fields and anchTime.
    /// </summary>
    public void GetUWBAnchPos(byte id) //基站id
    {
        get_anch_pos_t req = new get_anch_pos_t();
        req.anch_id = id;
        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.UNKNOW;
        receiver.id = DataDef.SubModuleID.UNKNOW;
        var bytes = Utility.StrcutToBytes(req);
        SendPackage(DataDef.DeviceName.UWB, DataDef.Command.UWB_GET_ANCH_POS, 0, bytes, bytes.Length, receiver);
    }

  

    /// <summary>
    /// Besides SetWorkModeAck, the reply also refreshes UWBType and UWBID from the sender id.
    /// </summary>
    public void SetUWBWorkMode(byte mode, byte id) //发送id和mode
    {
        set_work_model_t req = new set_work_model_t();
        req.id = id;
        req.mode = mode;
        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.UNKNOW;
        receiver.id = DataDef.SubModuleID.UNKNOW;
        var bytes = Utility.StrcutToBytes(req);
        SendPackage(DataDef.DeviceName.UWB, DataDef.Command.UWB_SET_WORK_MODEL, 0, bytes, bytes.Length, receiver);
    }

    /// <summary>
    /// A request with no payload; its ack sets SetCalibAck and SetCalibAckTime.
    /// </summary>
    public void SetImuCalib()
    {
        module_property_t receiver = new module_property_t();
        receiver.type = DataDef.SubModuleType.UNKNOW;
        receiver.id = DataDef.SubModuleID.UNKNOW;
        SendPackage(DataDef.DeviceName.UWB, DataDef.Command.UWB_SET_IMUML0_CALIB, 0, null, 0, receiver);
    }
    #endregion

    #region Referee
    /// <summary>
    /// The robot argument fills the header's robot fields in place of ALL. The answer arrives as
    /// RFID_Read_Resp and becomes an RFIDReadInfoEvent.
    /// </summary>
    public void RFID_Read_Req(string deviceName,module_property_t receiver, CRobot_property_t robot)
    {
        SendPackage(deviceName,DataDef.Command.RFID_Read_Req,0,null, 0,receiver,robot);
    }
    public void RFID_WRITE(string deviceName,module_property_t receiver,CRobot_property_t robot,byte[] data)
    {
        // data must be non-null because its Length is read here; an empty array sends a frame with
        // a header only.
        SendPackage(deviceName,DataDef.Command.RFID_Write, 0, data, data.Length,receiver,robot);
    }
    #endregion
    /// <summary>
    /// Check  module info from  referee...
    /// </summary>
    /// <param name="deviceName">设备名字</param>
    /// <param name="receiver">目标模块</param>
    public void CheckRefereeModuleInfo(string deviceName, module_property_t receiver)
    {
        // Sends the same query as CheckAllDeviceInfo, but to a receiver chosen by the caller. The
        // reply goes through the MAINBOARD branch or the referee-device branch of OnParsePackage,
        // depending on deviceName.
        SendPackage(deviceName, DataDef.Command.QUERY_DEVICE_INFO, 0, null, 0, receiver);
    }
    #region  data processing
    /// <summary>
    /// 收到响应包解析。
    /// </summary>
    private void OnParsePackage(PackageReceivedEvent ev)
    {
        // ev.data holds the whole frame. Each branch decodes the header at offset 0 and the
        // payload struct directly after it.
        var buffer = ev.data;
        if (ev.DeviceName == DataDef.DeviceName.MOTOR)//motor
        {
            CommonHeader_V3 commonHeader = (CommonHeader_V3)Utility.BytesToStruct(buffer, 0, typeof(CommonHeader_V3));
            // A length of 0 means there is no payload, so the frame is dropped before any payload
            // struct is read.
            if (commonHeader.length == 0) return;

            if (commonHeader.cmd_Id == DataDef.Command.QUERY_DEVICE_INFO)
            {
                var response = (query_device_info_ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(query_device_info_ack_t));
                // Only the first info reply is stored for each device name; later replies keep the
                // earlier id array.
                if (!DataManager.Instance.DicDeviceIDs.ContainsKey(DataDef.DeviceName.MOTOR))
                {
                    DataManager.Instance.DicDeviceIDs.Add(DataDef.DeviceName.MOTOR, response.deviceId);
                }
                // Cpu_id, the version fields, CheckTime and ProductInfo are shared with the UWB
                // branch, so they reflect whichever device answered last.
                response.deviceId.CopyTo(m_data.Cpu_id, 0);
                m_data.App_version = response.app_version;
                m_data.Loader_version = response.loader_version;
                m_data.CheckTime = System.DateTime.Now;
                m_data.Commom_Robot = commonHeader.robot;
                m_data.ProductInfo.ProductType = commonHeader.sender.type;
                // SubModuleID and SubModuleType both come from the same sender.id byte, through
                // BitFormOneByte with (0,5) and (5,3).
                m_data.ProductInfo.SubModuleID = Utility.BitFormOneByte(commonHeader.sender.id, 0, 5);
                m_data.ProductInfo.SubModuleType = Utility.BitFormOneByte(commonHeader.sender.id, 5, 3);
                m_data.ProductInfo.LoadVersion = response.loader_version;
                m_data.ProductInfo.AppVersion = response.app_version;
                response.deviceId.CopyTo(m_data.ProductInfo.CpuID, 0);

                m_data.ProductInfo.ProductName = DataDef.DeviceName.MOTOR;
                m_data.ProductInfo.ProductID = DataManager.MotorProductID;
                m_data.ProductInfo.ProductVersion = DataManager.MotorProductVersion;

                robot_property_t robot;
                robot.type = commonHeader.robot.type;
                robot.id = commonHeader.robot.id;

                ModuleItem item = new ModuleItem(commonHeader.sender.type, commonHeader.sender.id, response.loader_version, response.app_version, response.deviceId, robot, response.reserved);
                // The event waits in the queue of MainThreadEventCenter and reaches its listeners
                // on the next pass of Run.
                MainThreadEventCenter.Instance.PostEvent( new ModuleItemObjectEvent(item, ev.DeviceName));
                Shell.WriteLine(Shell.Level_Suc, "device_id:0x {0},AppVersion:{1},Load_version:{2}", Utility.hex2string(response.deviceId, 4), Utility.MakeLongVersionStr(response.app_version), Utility.MakeLongVersionStr(response.loader_version));

            }
            else if (commonHeader.cmd_Id == DataDef.Command.PARAMETER_CHECK)//基本信息反馈
            {
                var response = (motor_parameter_check_ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(motor_parameter_check_ack_t));
                m_data.bsDeviceCode = response.dt_code;
                m_data.bsDeviceid = response.dt_id;

                m_data.bsPwm_UserMaxSpeed = response.dt_pwm_usermaxspeed;
                m_data.bsPwm_SpeedI = response.dt_pwm_speedi;
                m_data.bsPwm_SpeedP = response.dt_pwm_speedp;
                m_data.bsPwm_model = response.dt_pwm_model;

                m_data.bsBasicRecode = response.recode;

                // BasicCheckTime is refreshed on every reply, so it tells when the bs* values last
                // changed.
                m_data.BasicCheckTime = System.DateTime.Now;

                Shell.WriteLine(Shell.Level_Suc, "收到基本数据查询包，并提交到数据中心");
            }
            else if (commonHeader.cmd_Id == DataDef.Command.BASICPARAM_SET_REQ)//基本信息设置反馈
            {
                var response = (motor_basicparam_set_ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(motor_basicparam_set_ack_t));
                m_data.BaseParaSetRecode = response.recode;

                // Both outcomes post the same event with the recode; 0 means success, and any
                // other value is logged in hex, for example 0x03.
                if (response.recode == 0)
                {
                    Shell.WriteLine(Shell.Level_Suc, "电调基本参数设置成功");
                    MainThreadEventCenter.Instance.PostEvent( new MotorBaseSetAckEvent(DataDef.DataType.BASE, response.recode));
                }
                else
                {
                    Shell.WriteLine(Shell.Level_Suc, "电调基本参数设置失败:0x{0:X2}", response.recode);
                    MainThreadEventCenter.Instance.PostEvent( new MotorBaseSetAckEvent(DataDef.DataType.BASE, response.recode));
                }
            }
            else if (commonHeader.cmd_Id == DataDef.Command.ADVANCED_CHECK_REQ)
            {
                var response = (motor_crypticparam_check_ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(motor_crypticparam_check_ack_t));
                m_data.AdvanceCheckTime = System.DateTime.Now;
                m_data.adSlimit = response.dt_outrotate_limit;
                m_data.adElimit = response.dt_outecurrent_limit;
                m_data.adVlimit = response.dt_outvoltage_limit;
                m_data.adDeviceId = response.dt_id;

                Shell.WriteLine(Shell.Level_Suc, "收到高级数据查询包，并提交到数据中心");
            }
            else if (commonHeader.cmd_Id == DataDef.Command.ADVANCED_PARA_SET)
            {
                var response = (motor_crypticparam_set_ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(motor_crypticparam_set_ack_t));
                m_data.AdvanceParaSetRecode = response.recode;
                if (response.recode == 0)
                {
                    Shell.WriteLine(Shell.Level_Suc, "电调高级参数设置成功");
                }
                else
                {
                    Shell.WriteLine(Shell.Level_Suc, "电调高级参数设置失败:0x{0:X2}", response.recode);
                }

            }
            else if (commonHeader.cmd_Id == DataDef.Command.DATA_EXCHANGE)
            {
                var response = (motor_data_exchage_ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(motor_data_exchage_ack_t));
                m_data.DataExchangeTime = System.DateTime.Now;
                m_data.edDtTemp = response.dt_dttemperature;
                m_data.edMotorTemp = response.dt_motortemperature;
                m_data.edEcurrent = response.dt_ecurrent;
                m_data.edVoltage = response.dt_valtage;
                m_data.edSpeed = response.dt_rotationalspeed;

                m_data.edRecode = response.recode;
                m_data.edDeviceid = response.dt_id;
                // The speed sample is queued even when recode is non-zero; only the log line
                // reacts to a failure.
                m_data.updateQue(response.dt_rotationalspeed);
                if (response.recode != 0)
                {
                    Shell.WriteLine(Shell.Level_Suc, "电调周期数据交互失败:0x{0:X2}", response.recode);
                }
            }
        }
        else if (ev.DeviceName == DataDef.DeviceName.UWB)
        {
            CommonHeader_V3 commonHeader = (CommonHeader_V3)Utility.BytesToStruct(buffer, 0, typeof(CommonHeader_V3));
            if (commonHeader.length == 0) return;
            if (commonHeader.cmd_Id == DataDef.Command.QUERY_DEVICE_INFO)
            {
                // UWB also keeps its own split of sender.id in UWBType and UWBID, in addition to
                // the one stored in ProductInfo.
                m_data.UWBType = Utility.BitFormOneByte(commonHeader.sender.id, 5, 3);
                m_data.UWBID = Utility.BitFormOneByte(commonHeader.sender.id, 0, 5);

                var response = (query_device_info_ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(query_device_info_ack_t));
                if (!DataManager.Instance.DicDeviceIDs.ContainsKey(DataDef.DeviceName.UWB))
                {
                    DataManager.Instance.DicDeviceIDs.Add(DataDef.DeviceName.UWB, response.deviceId);
                }
                response.deviceId.CopyTo(m_data.Cpu_id, 0);
                m_data.App_version = response.app_version;
                m_data.Loader_version = response.loader_version;
                m_data.CheckTime = System.DateTime.Now;
                m_data.Commom_Robot = commonHeader.robot;

                m_data.ProductInfo.ProductType = commonHeader.sender.type;
                m_data.ProductInfo.SubModuleID = Utility.BitFormOneByte(commonHeader.sender.id, 0, 5);
                m_data.ProductInfo.SubModuleType = Utility.BitFormOneByte(commonHeader.sender.id, 5, 3);
                m_data.ProductInfo.LoadVersion = response.loader_version;
                m_data.ProductInfo.AppVersion=response.app_version;
                response.deviceId.CopyTo(m_data.ProductInfo.CpuID, 0);

                m_data.ProductInfo.ProductName = DataDef.DeviceName.UWB;
                m_data.ProductInfo.ProductID = DataManager.UWBProductID;
                m_data.ProductInfo.ProductVersion = DataManager.UWBProductVersion;
                Shell.WriteLine(Shell.Level_Suc, "device_id:0x {0},AppVersion:{1},Load_version:{2}", Utility.hex2string(response.deviceId, 4), Utility.MakeLongVersionStr(response.app_version), Utility.MakeLongVersionStr(response.loader_version));

            }
            // This is a separate if rather than an else-if, so after the info branch runs, the
            // checks below are still tested against the same cmd_Id.
            if (commonHeader.cmd_Id == DataDef.Command.UWB_GET_MODULE_INFO)
            {
                var response = (module_info_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(module_info_t));

                m_data.modInfoX = response.x;
                m_data.modInfoY = response.y;
                // Integer division by 100 drops the last two digits: a raw yaw of 12345 becomes
                // 123.
                m_data.modInfoYaw = (ushort)(response.yaw / 100);
                m_data.modInfoDist = response.distance;
                m_data.modInfoErrMask = response.err_mask;
                m_data.modInfoReserved = response.reserved;
                m_data.modTime = System.DateTime.Now;
            }
            else if (commonHeader.cmd_Id == DataDef.Command.UWB_GET_ANCH_POS)
            {
                // The reply is decoded with the same get_anch_pos_t struct that the request uses.
                var response = (get_anch_pos_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(get_anch_pos_t));

                m_data.anchId = response.anch_id;
                m_data.anchX = response.x;
                m_data.anchY = response.y;
                m_data.anchZ = response.z;
                m_data.anchTime = System.DateTime.Now;
                Shell.WriteLine(Shell.Level_Suc, "uwb 获取指定基站坐标收到ACK");
            }
            else if (commonHeader.cmd_Id == DataDef.Command.UWB_SET_IMUML0_CALIB)
            {
                var response = (ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(ack_t));

                m_data.SetCalibAck = response.ack;
                m_data.SetCalibAckTime = System.DateTime.Now;
                Shell.WriteLine(Shell.Level_Suc, "uwb 校正收到ACK");
            }
            else if (commonHeader.cmd_Id == DataDef.Command.UWB_SET_ANCH_POS)
            {
                var response = (ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(ack_t));

                m_data.SetAnchAck = response.ack;
                m_data.SetAnchAckTime = System.DateTime.Now;
                Shell.WriteLine(Shell.Level_Suc, "uwb 设置指定基站左边收到ACK");
            }
            else if (commonHeader.cmd_Id == DataDef.Command.UWB_SET_WORK_MODEL)
            {
                m_data.UWBType = Utility.BitFormOneByte(commonHeader.sender.id, 5, 3);
                m_data.UWBID = Utility.BitFormOneByte(commonHeader.sender.id, 0, 5);
                var response = (ack_t)Utility.BytesToStruct(buffer, Marshal.SizeOf(commonHeader), typeof(ack_t));

                m_data.SetWorkModeAck = response.ack;
                m_data.SetWorkModeAckTime = System.DateTime.Now;
                Shell.WriteLine(Shell.Level_Suc, "uwb 设置工作模式反馈收到ACK");
            }
        }
        else if (ev.DeviceName == DataDef.DeviceName.MAINBOARD)
        {
            CommonHeader_V3 commonHeader = (CommonHeader_V3)Utility.BytesToStruct(buffer, 0, typeof(CommonHeader_V3));
            if (commonHeader.length == 0)
            {
                return;
            }

            if (commonHeader.cmd_Id == DataDef.Command.QUERY_DEVICE_INFO)
            {                
                query_device_info_ack_t response = (query_device_info_ack_t)Utility.BytesToStruct(buffer, System.Runtime.InteropServices.Marshal.SizeOf(commonHeader), typeof(query_device_info_ack_t));

                robot_property_t robot;
                robot.type = commonHeader.robot.type;
                robot.id = commonHeader.robot.id;

                // Unlike the motor branch, a mainboard reply leaves DicDeviceIDs, Cpu_id and the
                // version fields untouched and updates only ProductInfo, besides posting the
                // ModuleItem.
                ModuleItem item = new ModuleItem(commonHeader.sender.type, commonHeader.sender.id, response.loader_version, response.app_version, response.deviceId, robot, response.reserved);
                MainThreadEventCenter.Instance.PostEvent( new ModuleItemObjectEvent(item, ev.DeviceName));

                m_data.ProductInfo.ProductType = commonHeader.sender.type;
                m_data.ProductInfo.SubModuleID = Utility.BitFormOneByte(commonHeader.sender.id, 0, 5);
                m_data.ProductInfo.SubModuleType = Utility.BitFormOneByte(commonHeader.sender.id, 5, 3);
                m_data.ProductInfo.LoadVersion = response.loader_version;
                m_data.ProductInfo.AppVersion = response.app_version;
                response.deviceId.CopyTo(m_data.ProductInfo.CpuID, 0);

                // A mainboard reply is recorded in ProductInfo under the REFEREE name and product
                // id.
                m_data.ProductInfo.ProductName = DataDef.DeviceName.REFEREE;
                m_data.ProductInfo.ProductID = DataManager.RefereeProductID;
                m_data.ProductInfo.ProductVersion = DataManager.RefereeProductVersion;
                Shell.WriteLine(Shell.Level_Suc, "device_id:0x {0},AppVersion:{1},Load_version:{2}", Utility.hex2string(response.deviceId, 4), Utility.MakeLongVersionStr(response.app_version), Utility.MakeLongVersionStr(response.loader_version));
            }
        }
        else
        {
            // Only these referee device names are decoded here; frames from any other name fall
            // through and are ignored.
            if (ev.DeviceName == DataDef.DeviceName.STRIKE || ev.DeviceName == DataDef.DeviceName.BLOODBAR
                || ev.DeviceName == DataDef.DeviceName.CAMERA||ev.DeviceName==DataDef.DeviceName.RFID
                || ev.DeviceName== DataDef.DeviceName.SpeedDetect || ev.DeviceName == DataDef.DeviceName.UWB_REF
                || ev.DeviceName == DataDef.DeviceName.WIRELESS_TRANSMISSION)
            {
                // The device name is logged at warning level for every frame from these devices,
                // before the length check.
                Shell.WriteLine(Shell.Level_Warning, ev.DeviceName);
                CommonHeader_V3 commonHeader = (CommonHeader_V3)Utility.BytesToStruct(buffer, 0, typeof(CommonHeader_V3));
                if (commonHeader.length == 0)
                {
                    return;
                }
                // For referee devices the info reply only posts a ModuleItem; DataManager is not
                // updated.
                if (commonHeader.cmd_Id == DataDef.Command.QUERY_DEVICE_INFO)//查询设备
                {
                    var response = (query_device_info_ack_t)Utility.BytesToStruct(buffer, System.Runtime.InteropServices.Marshal.SizeOf(commonHeader), typeof(query_device_info_ack_t));

                    robot_property_t robot;
                    robot.type = commonHeader.robot.type;
                    robot.id = commonHeader.robot.id;

                    ModuleItem item = new ModuleItem(commonHeader.sender.type, commonHeader.sender.id, response.loader_version, response.app_version, response.deviceId, robot, response.reserved);
                    MainThreadEventCenter.Instance.PostEvent( new ModuleItemObjectEvent(item, ev.DeviceName));
                }
                else if (commonHeader.cmd_Id == DataDef.Command.RFID_Read_Resp)//读取RFID
                {
                    // The sender module travels with the RFID data, so listeners can tell which
                    // module replied.
                    RFID_data_t response = (RFID_data_t)Utility.BytesToStruct(buffer, System.Runtime.InteropServices.Marshal.SizeOf(commonHeader), typeof(RFID_data_t));
                    Cmodule_property module = new Cmodule_property(commonHeader.sender.type, commonHeader.sender.id);
                    MainThreadEventCenter.Instance.PostEvent(new RFIDReadInfoEvent(response, module));
                }                
            }
        }
    }
    #endregion

    #region member Variables    
    /// <summary>
    /// Maps a device name to a presence flag; written by OnPortChanged and read by bExist.
    /// </summary>
    private Dictionary<string, bool> m_dicState;
    private object objLock;
    private DataManager m_data;
    #endregion
}
