/*
 * Keeps one PortState per open serial port and, on each update, first rescans the port list at
 * most once a second, then drains every port's input into its buffer and cuts whole frames from
 * it. A port stays unnamed, and its frames are ignored, until a device-info reply identifies it.
 * Naming and removal are what the rest of the program hears about, through the update service and
 * main-thread events. Outgoing data arrives as events and is written straight to the chosen port,
 * and any read or write exception closes and forgets that port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Serial service (slot 5). Opens every port it finds, asks each for its device info until a reply
/// names it motor, uwb or mainboard, cuts frames from the byte stream and routes them: upgrade
/// replies to UpdateService, all others to the main thread as PackageReceivedEvent.
/// </summary>
public class SerialPortService : BaseService
{
    /// <summary>
    /// One per open port. Buffer keeps bytes read but not yet cut into frames, so a frame split
    /// across two reads is joined on a later pass. DeviceName stays null until a device-info reply
    /// names the port.
    /// </summary>
    class PortState
    {
        public SerialPort Port;
        public string DeviceName;
        public List<byte> Buffer = new List<byte>();
    }

    /// <summary>
    /// Only replies naming one of these three devices can identify a port; a reply from any other
    /// sender leaves the port unnamed.
    /// </summary>
    private static readonly string[] LegalDevices = { DeviceKeys.MOTOR, DeviceKeys.UWB, DeviceKeys.MAINBOARD };
    /// <summary>
    /// Frame sizes come from the struct layouts, so CutFrame and OnFrame stay in step with
    /// CommonHeader_V3 and CommonTail if their fields change.
    /// </summary>
    private static readonly int HeaderSize = Marshal.SizeOf(typeof(CommonHeader_V3));
    private static readonly int TailSize = Marshal.SizeOf(typeof(CommonTail));

    /// <summary>
    /// Keyed by the port name as given by GetPortNames or an arrive event; RemovePort removes by
    /// Port.PortName, so the two must match.
    /// </summary>
    private Dictionary<string, PortState> m_ports = new Dictionary<string, PortState>();
    // Ports that could not be opened; tried again only after they have gone away.
    private HashSet<string> m_failedPorts = new HashSet<string>();
    /// <summary>
    /// Set from CMD_TELLCURRENTDEVICE; RemovePort compares a lost port's device with it to decide
    /// whether to post LostConnectEvent.
    /// </summary>
    private string m_currentDevice;
    /// <summary>
    /// MinValue makes the first update scan at once.
    /// </summary>
    private DateTime m_lastScan = DateTime.MinValue;

    protected override void Init()
    {
        base.Init();
        AddEvent(EventID.CMD_PACKAGE_SEND, new Action<PortSendEvent>(OnPortSend));
        AddEvent(EventID.CMD_PACKAGE_SEND_BY_COM, new Action<PortSendAccordPortNameEvent>(ev => Write(ev.PortName, ev.data, ev.len)));
        // An arrive event opens the port at once without waiting for the next scan. Since OpenPort
        // does not consult m_failedPorts, this also retries a port that failed before.
        AddEvent(EventID.CMD_PORT_ARRIVE, new Action<PortArriveEvent>(ev => OpenPort(ev.PortName)));
        AddEvent(EventID.CMD_TELLCURRENTDEVICE, new Action<TellCurrentDeviceEvent>(ev => m_currentDevice = ev.CurrentDevice));
        // The reply lists only identified devices, not every open port.
        AddEvent(EventID.CMD_ASKLEGALPORTS, new Action<AskLegalPortsEvent>(ev =>
            MainThreadEventCenter.Instance.PostEvent(new AskLegalPortsEvent(NamedDevices()))));
    }

    protected override void update()
    {
        // Scanning is throttled to once a second because it lists ports and probes every unnamed
        // one; reading below runs on every call.
        if ((DateTime.Now - m_lastScan).TotalMilliseconds >= 1000)
        {
            m_lastScan = DateTime.Now;
            Scan();
        }
        // Iterates a copy because Read removes the port from m_ports when it throws.
        foreach (var state in m_ports.Values.ToList())
        {
            Read(state);
        }
    }

    /// <summary>
    /// Opens new ports, drops those that are gone and probes the ones not yet named.
    /// </summary>
    private void Scan()
    {
        string[] listed = SerialPort.GetPortNames();
        foreach (string name in listed)
        {
            // Ports that failed to open are skipped until they vanish, so a busy port is not
            // reopened and logged every second.
            if (!m_ports.ContainsKey(name) && !m_failedPorts.Contains(name))
            {
                OpenPort(name);
            }
        }
        // A name leaves the failed set only once it is neither listed nor present as a file path,
        // so unplugging and replugging the device lets the scan try it again.
        m_failedPorts.RemoveWhere(name => !listed.Contains(name) && !File.Exists(name));
        foreach (var state in m_ports.Values.ToList())
        {
            if (!listed.Contains(state.Port.PortName) && !File.Exists(state.Port.PortName))
            {
                RemovePort(state);
            }
            else if (state.DeviceName == null)
            {
                // Unnamed ports are probed again on every scan, so a device that missed the first
                // request or came up late is still identified.
                Probe(state);
            }
        }
    }

    private void OpenPort(string name)
    {
        // An already open port is left alone, which keeps an arrive event and a scan from opening
        // it twice.
        if (m_ports.ContainsKey(name))
        {
            return;
        }
        try
        {
            var port = new SerialPort(name, 115200, Parity.None, 8, StopBits.One);
            port.Open();
            m_ports[name] = new PortState { Port = port };
            // The first probe goes out as soon as the port opens rather than at the next scan.
            Probe(m_ports[name]);
            Shell.WriteLine(Shell.Level_Normal, "串口{0}已打开", name);
        }
        catch (Exception ex)
        {
            // Any failure parks the name so Scan stops retrying it until the port goes away.
            m_failedPorts.Add(name);
            Shell.WriteLine(Shell.Level_Warning, "串口{0}打开失败:{1}", name, ex.Message);
        }
    }

    private void Probe(PortState state)
    {
        byte[] probe = ProtocalManager.CommonCheckDevicePackage();
        Write(state, probe, probe.Length);
    }

    private void RemovePort(PortState state)
    {
        // The port leaves the map before Close is tried, so it is forgotten even if Close throws.
        m_ports.Remove(state.Port.PortName);
        try
        {
            state.Port.Close();
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Warning, ex.Message);
        }
        Shell.WriteLine(Shell.Level_Warning, "串口{0}已移除", state.Port.PortName);
        // An unnamed port was never announced, so its removal is not announced either.
        if (state.DeviceName == null)
        {
            return;
        }
        PostServiceEvent((int)System_svc.UpdateSvc, new PortRemoveEvent(state.Port.PortName, state.DeviceName));
        MainThreadEventCenter.Instance.PostEvent(new NotifyDevicePageEvent(NamedDevices()));
        // 0 marks removal here, as 1 marks arrival in OnFrame.
        MainThreadEventCenter.Instance.PostEvent(new TellPortChangedToUIEvent(0, state.DeviceName));
        if (state.DeviceName == m_currentDevice)
        {
            MainThreadEventCenter.Instance.PostEvent(new LostConnectEvent());
        }
    }

    private string[] NamedDevices()
    {
        return m_ports.Values.Where(s => s.DeviceName != null).Select(s => s.DeviceName).ToArray();
    }

    /// <summary>
    /// A device name goes to its port, a port name to that port, and a sub-module name to the
    /// mainboard's port.
    /// </summary>
    private void OnPortSend(PortSendEvent ev)
    {
        // Lookup order is device name first, then port name as key, then the mainboard. For
        // example, a sub-module name matches no DeviceName and no key, so its data goes out on the
        // mainboard's port.
        PortState state = m_ports.Values.FirstOrDefault(s => s.DeviceName == ev.DeviceName);
        if (state == null && ev.DeviceName != null && !m_ports.TryGetValue(ev.DeviceName, out state))
        {
            state = m_ports.Values.FirstOrDefault(s => s.DeviceName == DeviceKeys.MAINBOARD);
        }
        if (state == null)
        {
            Shell.WriteLine(Shell.Level_Warning, "设备{0}未连接，数据未发送", ev.DeviceName);
            return;
        }
        Write(state, ev.data, ev.len);
    }

    private void Write(string portName, byte[] data, int len)
    {
        PortState state;
        // Data for a port name not in m_ports is dropped without a log.
        if (m_ports.TryGetValue(portName, out state))
        {
            Write(state, data, len);
        }
    }

    private void Write(PortState state, byte[] data, int len)
    {
        try
        {
            state.Port.Write(data, 0, len);
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Error, ex.Message);
            // A failed write counts as a lost device: the port is closed and, if it was named, the
            // loss is announced.
            RemovePort(state);
        }
    }

    private void Read(PortState state)
    {
        try
        {
            // Only bytes already received are read, so a quiet port never blocks the update loop.
            int count = state.Port.BytesToRead;
            if (count <= 0)
            {
                return;
            }
            byte[] data = new byte[count];
            count = state.Port.Read(data, 0, count);
            // Read may return fewer bytes than asked, so only the first count bytes are kept.
            state.Buffer.AddRange(data.Take(count));
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Error, ex.Message);
            RemovePort(state);
            return;
        }
        byte[] frame;
        // Several frames can arrive in one read; the loop cuts them all before returning.
        while ((frame = CutFrame(state.Buffer)) != null)
        {
            OnFrame(state, frame);
        }
    }

    /// <summary>
    /// Takes the first whole frame off the buffer: 0x5A, a header whose CRC8 holds, the payload
    /// and a CRC16 that holds. A byte that starts no good frame is skipped; null while a frame is
    /// still incomplete.
    /// </summary>
    public static byte[] CutFrame(List<byte> buffer)
    {
        while (buffer.Count > 0)
        {
            // Bytes before a delimiter are noise and are dropped one at a time.
            if (buffer[0] != (byte)PelsaNo.HdrFlag_e.PROTO_FRAME_DELIMITER)
            {
                buffer.RemoveAt(0);
                continue;
            }
            if (buffer.Count < HeaderSize)
            {
                return null;
            }
            byte[] header = buffer.GetRange(0, HeaderSize).ToArray();
            // The last header byte is a CRC8 over the header bytes before it.
            if (CRCCheck.GetCRC8(header, HeaderSize - 1) != header[HeaderSize - 1])
            {
                // A bad header may just be a data byte equal to the delimiter; dropping only that
                // byte lets a real frame starting later in the buffer still be found.
                buffer.RemoveAt(0);
                continue;
            }
            // Header bytes 1 and 2 hold the payload length in machine byte order. For example, a
            // header declaring 10 payload bytes needs HeaderSize + 10 + TailSize bytes buffered
            // before the frame can be cut.
            int total = HeaderSize + BitConverter.ToUInt16(header, 1) + TailSize;
            if (buffer.Count < total)
            {
                return null;
            }
            byte[] frame = buffer.GetRange(0, total).ToArray();
            // The frame's last two bytes are a CRC16 over everything before them, header included.
            if (CRCCheck.GetCRC16(frame, total - 2) != BitConverter.ToUInt16(frame, total - 2))
            {
                buffer.RemoveAt(0);
                continue;
            }
            buffer.RemoveRange(0, total);
            return frame;
        }
        return null;
    }

    private void OnFrame(PortState state, byte[] frame)
    {
        var hdr = (CommonHeader_V3)Utility.BytesToStruct(frame, 0, typeof(CommonHeader_V3));
        string name;
        try
        {
            // The sender's type and id name the source, which on the mainboard's port can be one
            // of its sub-modules. An unknown pair falls back to the port's own name, which is null
            // on an unnamed port.
            name = DeviceKeys.GetKeyTypeName(hdr.sender.type, hdr.sender.id);
        }
        catch (KeyNotFoundException)
        {
            name = state.DeviceName;
        }
        if (state.DeviceName == null)
        {
            // An unnamed port accepts only a device-info reply from a legal device; all its other
            // frames are dropped until then.
            if (hdr.cmd_Id != DataDef.Command.QUERY_DEVICE_INFO || !LegalDevices.Contains(name))
            {
                return;
            }
            state.DeviceName = name;
            Shell.WriteLine(Shell.Level_Suc, "串口{0}识别为{1}", state.Port.PortName, name);
            PostServiceEvent((int)System_svc.UpdateSvc, new PortArriveEvent(state.Port.PortName, name));
            MainThreadEventCenter.Instance.PostEvent(new NotifyDevicePageEvent(NamedDevices()));
            MainThreadEventCenter.Instance.PostEvent(new TellPortChangedToUIEvent(1, name));
        }
        // The range is inclusive. Everything outside it goes to the main thread, including the
        // device-info reply that has just named the port.
        if (hdr.cmd_Id >= (ushort)PelsaNo.UpgradeCmd_e.UPGRADE_START_ACK && hdr.cmd_Id <= (ushort)PelsaNo.UpgradeCmd_e.UPGRADE_END_ACK)
        {
            PostServiceEvent((int)System_svc.UpdateSvc, new UpdatePackageAckEvent(name, frame));
        }
        else
        {
            MainThreadEventCenter.Instance.PostEvent(new PackageReceivedEvent(name, frame, frame.Length));
        }
    }
}
