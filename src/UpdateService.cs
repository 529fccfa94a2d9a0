/*
 * Uploads a firmware image to a robot module through the serial client service in three stages: a
 * start request, numbered fixed-size data blocks, and an end request carrying an MD5 checksum. A
 * request event loads the image into a per-module UpdateEntity. Each acknowledgement event moves
 * the upload to its next stage and posts progress or the final result to MainThreadEventCenter.
 * The periodic update call drives two timers that resend the start request or the current block or
 * end request, and give up with result 238. The stage, timers, resend count and current module are
 * single fields, so only one upload is driven at a time.
 */
using PelsaNo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


    public class UpdateService : BaseService
   {
        /// <summary>
        /// Arms Timer1, which resends the start request every 200 ms until the start ack arrives.
        /// </summary>
        bool m_bTimerOpen;
        /// <summary>
        /// Arms Timer2, which resends the current data block or end request. DeviceUpdateData and
        /// DeviceUpdateEnd set it, and a matching accepted ack clears it.
        /// </summary>
        bool m_bTimerResend;
        /// <summary>
        /// The module that the timers, BState and resends act on. PreDeviceUpdate sets it; it stays
        /// null until the first request.
        /// </summary>
        string m_curDeviceName;
        /// <summary>
        /// Resend counter shared by both timers. It is zeroed by a new request, by each accepted
        /// ack and by each give-up.
        /// </summary>
        int m_ReqCount;
        bool bCancelUpdate = false;
        /// <summary>
        /// Stage of the current upload as an UpdateState value, 0 until the first send. Acks for
        /// any other stage are dropped, and the resend timer uses this value to pick what to send.
        /// </summary>
        byte BState;
        public enum UpdateState
        {
            SendUpdateReq = 1,
            SendUpdateData = 2,
            SendUpdateEnd = 3
        }
        /// <summary>
        /// Per-module upload data keyed by module name. Each new request replaces the entry rather
        /// than merging into it, and later lookups assume the entry exists.
        /// </summary>
        Dictionary<string, UpdateEntity> m_dic;
        /// <summary>
        /// Per-device flag. 0 means idle, and OnDeviceUpdate refuses a new request while the value
        /// is 1. PreDeviceUpdate sets 1; the end ack, a cancel and both timers' give-ups set 0 again.
        /// </summary>
        Dictionary<string, byte> m_dicState;
        
        /// <summary>
        /// One timestamp shared by both timers, so each firing restarts the other timer's wait as
        /// well.
        /// </summary>
        DateTime m_lasttime = DateTime.Now;
        public UpdateService()
        {
            m_dic = new Dictionary<string, UpdateEntity>();
            m_dicState = new Dictionary<string, byte>();
            
        }

        /// <summary>
        /// How often this runs sets the timers' real precision: a timer fires on the first call
        /// that comes after its interval has passed.
        /// </summary>
        protected override void update()
        {
            base.update();
            Timer1();
            Timer2();
        }

        void Timer1()
        {
            if (!m_bTimerOpen)
                return;
            if ((DateTime.Now - m_lasttime).TotalMilliseconds>200 )
            {
                m_lasttime = DateTime.Now;
                Timer_Tick();
            }
        }
        void Timer2()
        {
            
            if (!m_bTimerResend)
                return;
            // An unacknowledged data or end packet, or a refused data packet, is resent every
            // 500 ms. After 15 resends (about 7.5 s) the upload stops and result 238 is posted.
            if ((DateTime.Now - m_lasttime).TotalMilliseconds > 500)
            {
                m_lasttime = DateTime.Now;//重发算超时
                // Accepted data acks zero m_ReqCount, so this limit counts resends of one block,
                // not of the whole upload.
                m_ReqCount++;
                if (m_ReqCount>15)
                {
                    m_bTimerResend = false;
                    m_ReqCount = 0;
                    m_dicState[m_curDeviceName] = 0;
                    MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(238,m_curDeviceName,m_dic[m_curDeviceName].receiverid));
                }
                else
                {
                    OnTimerDataResend();   
                }

            }

        }
        /// <summary>
        /// Resends by stage. While BState is still SendUpdateReq, nothing is sent from here.
        /// </summary>
        void OnTimerDataResend()
        {
            if(BState==(byte)UpdateState.SendUpdateData)
            {
                DeviceUpdateData(m_curDeviceName);
            }
            else if(BState==(byte)UpdateState.SendUpdateEnd)
            {
                DeviceUpdateEnd(m_curDeviceName);
         
            }
        }
        /// <summary>
        /// Each tick sends the start request and then counts it. The 21st timed send, about 4.2 s
        /// at 200 ms, is the last one before giving up. For the module named uwb, the give-up
        /// instead goes straight to the data blocks without a start ack, after its busy mark has
        /// already been set back to 0.
        /// </summary>
        void Timer_Tick()
        {
            DeviceUpdateReq(m_curDeviceName);
            
            m_ReqCount++;
            if (m_ReqCount>20)
            {
                m_bTimerOpen = false;
                m_ReqCount = 0;
                m_dicState[m_curDeviceName] = 0;
                if (m_curDeviceName == "uwb")
                {
                    m_bTimerOpen = false;
                    m_ReqCount = 0;
                    DeviceUpdateData("uwb");
                }
                else
                    MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(238, m_curDeviceName, m_dic[m_curDeviceName].receiverid));

                
            }
        }
        protected override void Init()
        {
            base.Init();
            // Every input of this service arrives through these registrations: requests, acks from
            // the module, port arrival and removal, cancels, and a test event.
            AddEvent((int)MainEventType.DEVICE_UPGRADE, new Action<DeviceUpdateReqEvent>(OnDeviceUpdate));//设备升级请求
            AddEvent((int)MainEventType.DEVICE_UPGRADE_RES, new Action<UpdatePackageAckEvent>(onDeviceUpdateAck));//升级应答
            AddEvent((int)MainEventType.PORT_ARRIVE, new Action<PortArriveEvent>(OnPortArrive));
            AddEvent((int)MainEventType.PORT_REMOVE, new Action<PortRemoveEvent>(OnPortRemove));
            AddEvent((int)MainEventType.DEVICE_UPGRADE_CANCLE, new Action<UpdateCancleEvent>(OnUpdateCancleEvent));
            AddEvent((int)MainEventType.TEST, new Action<TestEvent>(OnTest));
            

        }

        private void OnTest(TestEvent obj)
        {
            Shell.WriteLine(Shell.Level_Warning, "test in updateService");
        }

        private void OnUpdateCancleEvent(UpdateCancleEvent obj)
        {
            // The cancel ends the running upload: its timers stop and its module is free again.
            bCancelUpdate = true;
            m_bTimerOpen = false;
            m_bTimerResend = false;
            if (m_curDeviceName != null)
                m_dicState[m_curDeviceName] = 0;
        }

        private void OnDeviceUpdate(DeviceUpdateReqEvent obj)//升级请求
        {
            // The busy check is per module. A request for another module passes, and
            // PreDeviceUpdate then moves m_curDeviceName and the shared timers to that module.
            if (m_dicState.ContainsKey(obj.ModuleName))
            {
                if(m_dicState[obj.ModuleName] == 1)
                {
                    Shell.WriteLine(Shell.Level_Error, "升级正在进行中，请等待");
                    return;
                }
            }
            // Clears a previous cancel so acks are handled again, and starts the resend count from
            // 0.
            bCancelUpdate = false;
            m_ReqCount = 0;
            PreDeviceUpdate(obj);



        }

        void OnPortRemove(PortRemoveEvent obj)
        {
            string name = obj.DeviceName;
            Shell.WriteLine(Shell.Level_Suc, "remove test");
            if (m_dicState.ContainsKey(name))
            {
                if (m_dicState[name] == 0)
                    return;
            }
            
        }
        void OnPortArrive(PortArriveEvent obj)
        {
            Shell.WriteLine(Shell.Level_Suc, "arrive test");
            string name = obj.DeviceName;
            // A module still marked busy (not 0) restarts from block 0 when its port comes back:
            // seq is reset and the start-request timer is rearmed, so the whole image is sent
            // again. Modules with no busy mark are ignored.
            if (m_dicState.ContainsKey(name))
            {
                if (m_dicState[name] == 0)
                    return;
                else
                {
                    m_dic[name].seq = 0;//从头开始升级
                    m_bTimerOpen = true;
                }
            }
                
        }

        void PreDeviceUpdate(DeviceUpdateReqEvent obj)
        {
            string devicename = obj.ModuleName;
            // Set before the file check, so even a failed request changes the module the timers
            // act on.
            m_curDeviceName = devicename;

            if (!File.Exists(obj.bin_path))
            {
                // A missing file is reported through a DeviceUpdateAckEvent carrying 0xff, and no
                // busy mark is set. Read failures below post a DeviceUpdateRESEvent with 0xff
                // instead.
                MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(obj.ModuleName, 0, 0xff, 0));
                return;
            }
            if (obj.bin_path.EndsWith(".enc"))
            {
                try
                {
                    byte[] read = File.ReadAllBytes(obj.bin_path);
                    // The .enc header supplies the encryption type, the length announced in the
                    // start request and the checksum sent with the end request. The payload
                    // between header and tail is what gets split into blocks.
                    firmware_file_header header = (firmware_file_header)Utility.BytesToStruct(read, 0, typeof(firmware_file_header));
                    Shell.WriteLine(Shell.Level_Normal, "version:{0}", header.firmware_version);
                    // Payload length = file length − header size − tail size. A file shorter than
                    // header plus tail gives a negative length and lands in the catch, which
                    // reports result 0xff.
                    int len = read.Length - Marshal.SizeOf(typeof(firmware_file_header)) - Marshal.SizeOf(typeof(firmware_file_tail));
                    byte[] data = new byte[len];
                    Array.Copy(read, Marshal.SizeOf(typeof(firmware_file_header)), data, 0, len);
                    UpdateEntity update = new UpdateEntity();
                    update.cache = data;
                    update.encypt = header.encrypt_type;
                    update.data_size = header.raw_data_length;
                    update.seq = 0;
                    update.deviceid = obj.deviceid;
                    update.md5 = header.raw_checksum;
                    update.robot = obj.robot;
                    update.receiverid = obj.ModuleId;
                    // For a module seen before, both the entry and the busy mark are replaced, so
                    // a new request discards any earlier progress.
                    if (!m_dic.ContainsKey(devicename))
                        m_dic.Add(devicename, update);
                    else
                        m_dic[devicename] = update;
                    if (!m_dicState.ContainsKey(devicename))
                        m_dicState.Add(devicename, 1);
                    else
                        m_dicState[devicename] = 1;
                    // On this path the first start request waits for Timer1's next tick. The plain
                    // path below also sends one at once.
                    m_bTimerOpen = true;



                }
                catch (Exception e)
                {
                    Shell.WriteLine(Shell.Level_Error, e.Message);
                    MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(0xff, obj.ModuleName, obj.ModuleId));
                }
            }//读取升级固件 打包成消息 发送
            else
            {
                try
                {

                    byte[] read = File.ReadAllBytes(obj.bin_path);
                    UpdateEntity update = new UpdateEntity();
                    update.cache = read;
                    update.encypt = 0;
                    // A plain image is sent unencrypted: its full file length is announced, and
                    // its MD5 is computed over the whole file.
                    update.data_size = (uint)read.Length;
                    update.seq = 0;
                    update.deviceid = obj.deviceid;
                    update.robot = obj.robot;
                    update.receiverid = obj.ModuleId;
                    MD5 mD5 = MD5.Create();
                    byte[] md5 = mD5.ComputeHash(read);
                    update.md5 = md5;

                    if (!m_dic.ContainsKey(devicename))
                        m_dic.Add(devicename, update);
                    else
                        m_dic[devicename] = update;
                    if (!m_dicState.ContainsKey(devicename))
                        m_dicState.Add(devicename, 1);
                    else
                        m_dicState[devicename] = 1;
                    m_bTimerOpen = true;
                    DeviceUpdateReq(m_curDeviceName);
                }
                catch (Exception e)
                {
                    Shell.WriteLine(Shell.Level_Error, e.Message);
                    MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(0xff, obj.ModuleName, obj.ModuleId));
                }
            }
        }//升级请求
        private void onDeviceUpdateAck(UpdatePackageAckEvent obj)
        {
            // After a cancel, every ack is ignored until the next request starts an upload.
            if (bCancelUpdate)
                return;
            byte[] package = obj.package;
            string name = obj.deviceName;
            // Acks without a device name are ignored. For the rest, the payload is cut out after
            // the header, but only if its declared length fits inside the package.
            if (name != null)
            {
                int hdrSize = Marshal.SizeOf(typeof(CommonHeader_V3));
                if (package == null || package.Length < hdrSize)
                    return;
                CommonHeader_V3 hdr = (CommonHeader_V3)Utility.BytesToStruct(package, 0, typeof(CommonHeader_V3));
                if (hdr.length > package.Length - hdrSize)
                {
                    Shell.WriteLine(Shell.Level_Error, "UpdateAck length error: {0}", hdr.length);
                    return;
                }
                byte[] msg = new byte[hdr.length];
                Array.Copy(package, hdrSize, msg, 0, hdr.length);
                if (hdr.cmd_Id == (byte)UpgradeCmd_e.UPGRADE_START_ACK)
                {
                    if (msg.Length < Marshal.SizeOf(typeof(upgrade_start_ack_t)))
                        return;
                    upgrade_start_ack_t upgrade_start_Ack = (upgrade_start_ack_t)Utility.BytesToStruct(msg, 0, typeof(upgrade_start_ack_t));
                    // A nonzero start ack only logs. Timer1 stays armed, so the request keeps
                    // being resent until it succeeds or the timer gives up.
                    if (upgrade_start_Ack.ret_code == 0)
                    {
                        // A start ack is only accepted while waiting for one, so a late duplicate
                        // does not restart the data stage.
                        if(!(BState==(byte)UpdateState.SendUpdateReq))
                        {
                            return;
                        }
                        m_bTimerOpen = false;
                        m_ReqCount = 0;
                        DeviceUpdateData(name);
                        Shell.WriteLine(Shell.Level_Warning, string.Format("升级请求回复正常,{0}", name));
                    }
                    else
                    {
                        Shell.WriteLine(Shell.Level_Error, "UpdateStartAckError: {0}", upgrade_start_Ack.ret_code);
                    }
                }
                if (hdr.cmd_Id == (byte)UpgradeCmd_e.UPGRADE_DATA_ACK)
                {

                    if (msg.Length < Marshal.SizeOf(typeof(upgrade_data_ack_t)))
                        return;
                    upgrade_data_ack_t upgrade_data_Ack = (upgrade_data_ack_t)Utility.BytesToStruct(msg, 0, typeof(upgrade_data_ack_t));
                    // The ack must name the block in flight; stale or duplicate acks are dropped.
                    // m_dic must already hold an entry for this name.
                    if (m_dic[name].seq != upgrade_data_Ack.sequence)
                        return;
                    if(BState!=(byte)UpdateState.SendUpdateData)
                    {
                        return;
                    }
                    // A refused block leaves the resend timer armed, so it is sent again until the
                    // resends give up with 238.
                    if (upgrade_data_Ack.ret_code == 0)
                    {
                        m_bTimerResend = false;
                        m_ReqCount = 0;
                        UpdateEntity entity = m_dic[name];
                        // Worked example with a 1000-byte cache and 256-byte blocks: the ack for
                        // block 2 makes seq 3, and 768 < 1000, so block 3 is sent with progress
                        // floor(3*100/3.90625) = 76. The ack for block 3 makes seq 4, and 1024 >=
                        // 1000, so the end request goes out with progress 100.
                        entity.seq++;
                        //循环发送固件内容，每次发送256个字节，直至发送完成
                        if ((entity.seq) * ProtocolMicroDef.FIRMWAR_BLOCK_SIZE >= entity.cache.Length)
                        {
                            DeviceUpdateEnd(name);
                            MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(name, 100, upgrade_data_Ack.ret_code, hdr.sender.id));
                           
                        }

                        else
                        {      
                            DeviceUpdateData(name);
                            int prog = (int)Math.Floor(entity.seq * 100 / (entity.cache.Length / (double)ProtocolMicroDef.FIRMWAR_BLOCK_SIZE));
                            MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateAckEvent(name, prog, upgrade_data_Ack.ret_code, hdr.sender.id));
                        }
                    }
                    else
                    {
                        Shell.WriteLine(Shell.Level_Error, "UpdateDataAckError: {0}", upgrade_data_Ack.ret_code);
                    }
                }

                //升级结束
                if (hdr.cmd_Id == (byte)UpgradeCmd_e.UPGRADE_END_ACK)
                {
                    // End acks count only in the end stage. One that is too short returns before
                    // the resend timer is cleared, so the end request keeps being resent.
                    if (BState != (byte)UpdateState.SendUpdateEnd)
                    {
                        return;
                    }
                    if (msg.Length < Marshal.SizeOf(typeof(upgrade_end_ack_t)))
                        return;
                    m_bTimerResend = false;
                    m_ReqCount = 0;
                    upgrade_end_ack_t upgrade_end_Ack = (upgrade_end_ack_t)Utility.BytesToStruct(msg, 0, typeof(upgrade_end_ack_t));
                    // The module is marked idle before the result is posted, whether or not the
                    // device reports success.
                    if (m_dicState.ContainsKey(name))
                        m_dicState[name] = 0;
                    else
                        m_dicState.Add(name, 0);
                        
                    if (upgrade_end_Ack.ret_code == 0)
                    {
                        //升级成功
                        Shell.WriteLine(Shell.Level_Suc, "升级success");
                        
                        MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(0, name, hdr.sender.id));
                    }
                    else
                    {
                        Shell.WriteLine(Shell.Level_Error, "UpdateEndAckError: {0}", upgrade_end_Ack.ret_code);
                        // A failure posts the device's own ret_code as the result, so a result of
                        // 0 always means success.
                        MainThreadEventCenter.Instance.PostEvent(new DeviceUpdateRESEvent(upgrade_end_Ack.ret_code, name, hdr.sender.id));
                    }
                }
            }
        }//升级应答回调
        void DeviceUpdateReq(string devicename)
        {
            // Setting BState first lets onDeviceUpdateAck accept the start ack for this request.
            BState = (byte)UpdateState.SendUpdateReq;
            //准备好升级请求
            upgrade_start_request_t start_req = new upgrade_start_request_t();
            start_req.encrypt_type = m_dic[devicename].encypt;
            start_req.length = m_dic[devicename].data_size;
            start_req.deviceId = m_dic[devicename].deviceid;

            module_property_t receiver = new module_property_t();
            // "motor" always uses the fixed receiver DT7 / LEFT_FRONT. Other devices need an
            // entry in Dic_DeviceKeyToType, otherwise nothing is sent.
            if (devicename == "motor")
            {
                receiver.type = DataDef.SubModuleType.DT7;
                receiver.id = DataDef.SubModuleID.LEFT_FRONT;
            }
            else if (DeviceKeys.Dic_DeviceKeyToType.ContainsKey(devicename))
            {
                receiver.type = DeviceKeys.Dic_DeviceKeyToType[devicename];
                receiver.id = m_dic[devicename].receiverid;
            }
            else
            {
                Shell.WriteLine(Shell.Level_Error, "升级类型字典不正确没有key");
                return;
            }
            byte[] data = Utility.StrcutToBytes(start_req);
            SendPackage(devicename, (ushort)GimbalCmd_e.UPGRADE_START, 0,
                data, data.Length, receiver);
            Shell.WriteLine(Shell.Level_Suc, "升级请求已经发送");
        }

        void DeviceUpdateData(string devicename)
        {
            // The resend is armed before the receiver lookup, so an unknown module still ends in
            // the 238 give-up.
            m_bTimerResend = true;
            BState = (byte)UpdateState.SendUpdateData;
            //准备好数据消息
            upgrade_data_request_t start_req = new upgrade_data_request_t();
            start_req.data = new byte[ProtocolMicroDef.FIRMWAR_BLOCK_SIZE];
            UpdateEntity update = m_dic[devicename];
            start_req.sequence = update.seq;
            start_req.deviceId = update.deviceid;
            // Bytes left from this block's offset. The last block copies only those bytes and
            // leaves the rest of the fixed-size array zero: 1000 bytes at seq 3 with 256-byte
            // blocks copies 232 and leaves 24 zero.
            uint remain = ((uint)update.cache.Length) - update.seq * ProtocolMicroDef.FIRMWAR_BLOCK_SIZE;

            //将部分固件内容拷贝到数据消息中
            if (remain <= ProtocolMicroDef.FIRMWAR_BLOCK_SIZE)
                Array.Copy(update.cache, ProtocolMicroDef.FIRMWAR_BLOCK_SIZE * update.seq, start_req.data, 0, remain);
            else
                Array.Copy(update.cache, ProtocolMicroDef.FIRMWAR_BLOCK_SIZE * update.seq, start_req.data, 0, ProtocolMicroDef.FIRMWAR_BLOCK_SIZE);

            module_property_t receiver = new module_property_t();
            // Same receiver choice as in DeviceUpdateReq and DeviceUpdateEnd; keep the three
            // copies in step.
            if (devicename == "motor")
            {
                receiver.type = DataDef.SubModuleType.DT7;
                receiver.id = DataDef.SubModuleID.LEFT_FRONT;
            }
            else if (DeviceKeys.Dic_DeviceKeyToType.ContainsKey(devicename))
            {
                receiver.type = DeviceKeys.Dic_DeviceKeyToType[devicename];
                receiver.id = m_dic[devicename].receiverid;
            }
            else
            {
                Shell.WriteLine(Shell.Level_Error, "升级类型字典不正确没有key");
                return;
            }

            byte[] datas = Utility.StrcutToBytes(start_req);
            SendPackage(devicename, (ushort)GimbalCmd_e.UPGRADE_DATA, 0, datas, datas.Length, receiver);
        }
        void DeviceUpdateEnd(string devicename)
        {
            Shell.WriteLine(Shell.Level_Suc, "升级终止请求正在发送");
            m_bTimerResend = true;
            BState = (byte)UpdateState.SendUpdateEnd;
            //发送升级结束请求
            upgrade_end_request_t end_req = new upgrade_end_request_t();
            UpdateEntity update = m_dic[devicename];
            end_req.deviceId = update.deviceid;
            // The MD5 verify type is paired with the checksum: from the .enc header, or the MD5
            // computed for plain images.
            end_req.verify_type = ProtocolMicroDef.VERIFY_TYPE_MD5;
            end_req.verify_data = update.md5;

            module_property_t receiver = new module_property_t();
            if (devicename == "motor")
            {
                receiver.type = DataDef.SubModuleType.DT7;
                receiver.id = DataDef.SubModuleID.LEFT_FRONT;
            }
            else if (DeviceKeys.Dic_DeviceKeyToType.ContainsKey(devicename))
            {
                receiver.type = DeviceKeys.Dic_DeviceKeyToType[devicename];
                receiver.id = m_dic[devicename].receiverid;
            }
            else
            {
                Shell.WriteLine(Shell.Level_Error, "升级类型字典不正确没有key");
                return;
            }
            byte[] data = Utility.StrcutToBytes(end_req);
            SendPackage(devicename, (ushort)GimbalCmd_e.UPGRADE_END, 0, data, data.Length, receiver);
        }
    

        void SendPackage(string deviceName, ushort cmd_id, ushort seq, byte[] data, int data_len, module_property_t receiver)
        {

            // Frame layout: header, then the optional payload, then the tail, whose last two bytes
            // receive the CRC16.
            int package_len = Marshal.SizeOf(typeof(CommonHeader_V3)) + Marshal.SizeOf(typeof(CommonTail));
            // Add the package length of the data part.
            if ((data != null) && (data_len > 0))
            {
                package_len += data_len;
            }
            
            byte[] package = new byte[package_len];

            CommonHeader_V3 hdr = new CommonHeader_V3();

            hdr.cmd_Id = cmd_id;

            hdr.hdr_flag = (byte)PelsaNo.HdrFlag_e.PROTO_FRAME_DELIMITER;

            // Convert.ToUInt16 throws OverflowException for a payload longer than 65535 bytes or a
            // negative length.
            hdr.length = Convert.ToUInt16(data_len);
            hdr.receiver = receiver;

            // The robot field comes from the module's UpdateEntity, so the module must be in m_dic
            // before anything is sent.
            hdr.robot = m_dic[deviceName].robot;
            hdr.sender.type = (int)ModuleType_e.OTHER;
            hdr.sender.id = 0;
            // Every caller passes seq 0; block numbers travel inside the payload.
            hdr.seq_num = seq;

            // Calculate the CRC8 and fill it in the field.
            byte crc8 = CRCCheck.GetCRC8(Utility.StrcutToBytes( hdr), Marshal.SizeOf(hdr) - 1);
            // The CRC8 just computed covers every header byte but the last. All header fields must
            // be final before it is computed, and the header is serialized again after the CRC8 is
            // stored.
            hdr.crc8 = crc8;

            // Fill the struct CommomHeader into the array to_send.
            byte[] to_send = Utility.StrcutToBytes(hdr);

            to_send.CopyTo(package, 0);
            // Fill the data section into the array to_send.
            if ((data != null) && (data_len > 0))
            {
                // The payload must be in place before the CRC16 below, which covers the whole
                // frame except its last two bytes, written low byte first. For example, 0x1234 is
                // stored as 0x34 then 0x12.
                data.CopyTo(package, to_send.Length);
            }

            // Calculate the CRC16 code.
            ushort crc = CRCCheck.GetCRC16(package, package_len - 2);
            // Fill the CRC16 into package, LSB the first
            package[package_len - 2] = (byte)(crc & 0x00FF);
            package[package_len - 1] = (byte)((crc & 0xFF00) >> 8);

            // Sending is a posted event to the serial client service. No reply is awaited here;
            // acks come back through onDeviceUpdateAck.
            PostServiceEvent((int)ServiceType.SERIAL_CLIENT,
                new PortSendEvent(deviceName, package, package.Length));
        }
   }
