// Stand-in for the robot hardware: plays one device (motor, uwb or a referee mainboard with its
// RFID, strike and uwb_ref sub-modules) on a serial port, answering the program's frames with
// values computed from what it was sent.
// Usage: DeviceSim <port> motor|uwb|mainboard
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography;

class Module
{
    public byte Type;
    public byte Id;
    public uint LoaderVersion = 0x01000000;
    public uint AppVersion = 0x01000001;
    // Firmware upload in progress.
    public uint UpgradeLength;
    public Dictionary<uint, byte[]> Blocks = new Dictionary<uint, byte[]>();

    public byte[] DeviceId()
    {
        return Enumerable.Range(0, 12).Select(i => (byte)(Type * 16 + Id + i)).ToArray();
    }
}

class DeviceSim
{
    const byte PcType = 0x80;
    static readonly byte[] Robot = { 1, 1 };

    SerialPort port;
    List<Module> modules = new List<Module>();
    List<byte> buffer = new List<byte>();

    // motor
    byte dtCode, pwmModel = 1;
    ushort speedP = 100, speedI = 10, maxSpeed = 8000;
    ushort vLimit = 2400, eLimit = 2000, sLimit = 9000;
    short speed;
    // uwb
    Dictionary<byte, short[]> anchors = new Dictionary<byte, short[]>();
    byte workMode;
    DateTime start = DateTime.Now;
    // RFID card
    byte[] card = new byte[8];

    static void Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: DeviceSim <port> motor|uwb|mainboard");
            Environment.Exit(2);
        }
        new DeviceSim(args[0], args[1]).Run();
    }

    DeviceSim(string portName, string kind)
    {
        switch (kind)
        {
            case "motor": modules.Add(new Module { Type = 0x09, Id = 0x01 }); break;
            case "uwb": modules.Add(new Module { Type = 0x0E, Id = 0x21 }); break;
            case "mainboard":
                modules.Add(new Module { Type = 0x01, Id = 0 });
                modules.Add(new Module { Type = 0x04, Id = 0 });
                modules.Add(new Module { Type = 0x02, Id = 0 });
                modules.Add(new Module { Type = 0x02, Id = 1 });
                modules.Add(new Module { Type = 0x0E, Id = 0 });
                break;
            default:
                Console.Error.WriteLine("unknown device " + kind);
                Environment.Exit(2);
                break;
        }
        port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
        port.Open();
        Console.WriteLine("DeviceSim {0} on {1}", kind, portName);
    }

    void Run()
    {
        byte[] chunk = new byte[4096];
        while (true)
        {
            int n = port.Read(chunk, 0, chunk.Length);
            buffer.AddRange(chunk.Take(n));
            byte[] frame;
            while ((frame = CutFrame()) != null)
            {
                OnFrame(frame);
            }
        }
    }

    byte[] CutFrame()
    {
        while (buffer.Count > 0)
        {
            if (buffer[0] != 0x5A) { buffer.RemoveAt(0); continue; }
            if (buffer.Count < 14) return null;
            byte[] hdr = buffer.GetRange(0, 14).ToArray();
            if (Crc8(hdr, 13) != hdr[13]) { buffer.RemoveAt(0); continue; }
            int total = 14 + BitConverter.ToUInt16(hdr, 1) + 2;
            if (buffer.Count < total) return null;
            byte[] frame = buffer.GetRange(0, total).ToArray();
            if (Crc16(frame, total - 2) != BitConverter.ToUInt16(frame, total - 2)) { buffer.RemoveAt(0); continue; }
            buffer.RemoveRange(0, total);
            return frame;
        }
        return null;
    }

    static byte Crc8(byte[] data, int len)
    {
        byte crc = 0xFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++) crc = (byte)((crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
        }
        return crc;
    }

    static ushort Crc16(byte[] data, int len)
    {
        ushort crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= data[i];
            for (int b = 0; b < 8; b++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
        }
        return crc;
    }

    void Send(Module from, ushort cmd, ushort seq, byte[] payload)
    {
        var frame = new byte[14 + payload.Length + 2];
        frame[0] = 0x5A;
        BitConverter.GetBytes((ushort)payload.Length).CopyTo(frame, 1);
        BitConverter.GetBytes(cmd).CopyTo(frame, 3);
        BitConverter.GetBytes(seq).CopyTo(frame, 5);
        frame[7] = from.Type; frame[8] = from.Id;
        frame[9] = PcType; frame[10] = 0;
        frame[11] = Robot[0]; frame[12] = Robot[1];
        frame[13] = Crc8(frame, 13);
        payload.CopyTo(frame, 14);
        BitConverter.GetBytes(Crc16(frame, frame.Length - 2)).CopyTo(frame, frame.Length - 2);
        port.Write(frame, 0, frame.Length);
    }

    /// <summary>
    /// Modules a frame is addressed to: 0xFF/0xFF is everyone; the motor and uwb answer any address.
    /// </summary>
    IEnumerable<Module> Receivers(byte type, byte id)
    {
        if (modules.Count == 1 || (type == 0xFF && id == 0xFF)) return modules;
        return modules.Where(m => m.Type == type && m.Id == id);
    }

    void OnFrame(byte[] f)
    {
        ushort cmd = BitConverter.ToUInt16(f, 3);
        ushort seq = BitConverter.ToUInt16(f, 5);
        var p = new BinaryReader(new MemoryStream(f, 14, BitConverter.ToUInt16(f, 1)));
        foreach (Module m in Receivers(f[9], f[10]).ToList())
        {
            var o = new MemoryStream();
            var w = new BinaryWriter(o);
            p.BaseStream.Position = 0;
            ushort replyCmd = cmd;
            switch (cmd)
            {
                case 0x80:
                    w.Write(m.LoaderVersion); w.Write(m.AppVersion); w.Write(m.DeviceId()); w.Write(0u);
                    break;
                case 0x81:
                    p.ReadByte();
                    m.UpgradeLength = p.ReadUInt32();
                    m.Blocks.Clear();
                    w.Write((byte)0);
                    break;
                case 0x82:
                {
                    uint sequence = p.ReadUInt32();
                    p.ReadBytes(12);
                    // A block outside the announced image is refused.
                    bool fits = sequence * 256L < m.UpgradeLength;
                    if (fits) m.Blocks[sequence] = p.ReadBytes(256);
                    w.Write((byte)(fits ? 0 : 1)); w.Write(sequence);
                    break;
                }
                case 0x83:
                {
                    p.ReadBytes(12);
                    p.ReadByte();
                    byte[] verify = p.ReadBytes(16);
                    byte[] image = m.Blocks.OrderBy(b => b.Key).SelectMany(b => b.Value).Take((int)m.UpgradeLength).ToArray();
                    bool ok = image.Length == m.UpgradeLength && image.Length >= 4 && MD5.HashData(image).SequenceEqual(verify);
                    if (ok) m.AppVersion = BitConverter.ToUInt32(image, 0);
                    w.Write((byte)(ok ? 0 : 2));
                    break;
                }
                case 6400:
                {
                    byte dtId = p.ReadByte(); p.ReadByte(); short signal = p.ReadInt16();
                    speed = (short)(speed + (signal - speed) / 2);
                    w.Write((byte)0); w.Write(dtId); w.Write((ushort)2400); w.Write((short)(speed / 10));
                    w.Write(speed); w.Write((byte)40); w.Write((byte)45);
                    break;
                }
                case 6401:
                    w.Write((byte)0); w.Write((byte)m.Id); w.Write(dtCode); w.Write(pwmModel);
                    w.Write(speedP); w.Write(speedI); w.Write(maxSpeed);
                    break;
                case 6402:
                    p.ReadByte(); dtCode = p.ReadByte(); pwmModel = p.ReadByte();
                    speedP = p.ReadUInt16(); speedI = p.ReadUInt16(); maxSpeed = p.ReadUInt16();
                    w.Write((byte)0);
                    break;
                case 6403:
                    w.Write((byte)0); w.Write((byte)m.Id); w.Write(vLimit); w.Write(eLimit); w.Write(sLimit);
                    break;
                case 6404:
                    p.ReadByte(); vLimit = p.ReadUInt16(); eLimit = p.ReadUInt16(); sLimit = p.ReadUInt16();
                    w.Write((byte)0);
                    break;
                case 5889:
                    WritePosition(w);
                    break;
                case 5890:
                    w.Write((ushort)0);
                    break;
                case 5891:
                    anchors[p.ReadByte()] = new[] { p.ReadInt16(), p.ReadInt16(), p.ReadInt16() };
                    w.Write((ushort)0);
                    break;
                case 5892:
                {
                    byte id = p.ReadByte();
                    short[] pos = anchors.ContainsKey(id) ? anchors[id] : new short[3];
                    w.Write(id); w.Write(pos[0]); w.Write(pos[1]); w.Write(pos[2]);
                    break;
                }
                case 5893:
                    p.ReadByte(); workMode = p.ReadByte();
                    w.Write((ushort)0);
                    break;
                case 0x1606:
                    if (m.Type != 0x04) continue;
                    replyCmd = 0x1604;
                    w.Write(card);
                    break;
                case 0x1605:
                    if (m.Type != 0x04) continue;
                    card = p.ReadBytes(8);
                    continue;
                default:
                    continue;
            }
            Send(m, replyCmd, seq, o.ToArray());
        }
    }

    /// <summary>
    /// The module circles round the centre of the anchors set so far, one turn a minute, 100 cm out.
    /// </summary>
    void WritePosition(BinaryWriter w)
    {
        double cx = anchors.Count > 0 ? anchors.Values.Average(a => a[0]) : 0;
        double cy = anchors.Count > 0 ? anchors.Values.Average(a => a[1]) : 0;
        double angle = (DateTime.Now - start).TotalSeconds * Math.PI / 30;
        short x = (short)(cx + 100 * Math.Cos(angle));
        short y = (short)(cy + 100 * Math.Sin(angle));
        w.Write(x); w.Write(y);
        w.Write((ushort)((angle * 180 / Math.PI + 90) % 360 * 100));
        for (byte i = 0; i < 6; i++)
        {
            short[] a;
            w.Write(anchors.TryGetValue(i, out a) ? (short)Math.Sqrt((a[0] - x) * (a[0] - x) + (a[1] - y) * (a[1] - y)) : (short)0);
        }
        w.Write((short)(anchors.Count == 0 ? 0x3F : 0));
        w.Write((short)workMode);
    }
}
