/// <summary>
/// Small public type-and-id holders for robots and modules, plus the RFID request, write and read
/// protocol command numbers.
/// </summary>
public class CRobot_property_t
{
    public byte type;
    public byte id;
}

public class Cmodule_property
{
    public Cmodule_property(byte _type, byte _id)
    {
        type = _type;
        id = _id;
    }
    public byte type;
    public byte id;
}

public class RFID_Protocal_Command
{
    public const int CMD_RFID_REQ = 0x1606;
    public const int CMD_RFID_WRITE = 0x1605;
    public const int CMD_RFID_READ = 0x1604;
}
