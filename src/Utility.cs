/*
 * Holds the firmware description model and helpers for device data. The XML parsers build a
 * ProductAndFirmwareInfo from a device config, read an app version, or read a local update switch.
 * Each parser logs a failure through Shell instead of throwing. Utility copies marshalable structs
 * to and from byte arrays through unmanaged memory, and formats bits, hex and packed four-byte
 * versions.
 */
using System.Collections.Generic;
using System.Xml;

public class ProductAndFirmwareInfo
{
    public string ProductID; //产品ID
    public string ProductVersion; //产品版本
    public List<ModuleInfo> ListModules; //模块列表
    public string EnforceTime; //生效时间
    public ProductAndFirmwareInfo()
    {
        ListModules = new List<ModuleInfo>();
    }
}

public class ModuleInfo
{
    public string ModuleID; //模块ID
    public string ModuleVersion; //模块版本
    public string ModuleSize; //长度
    public string Md5; //MD5值
    public string ModuleFirmwName; //模块固件名称
    public string ModuleType; //模块类型
    public string ModuleName; //模块名称
}

public class XmlDeviceConfigParse
{
    /// <summary>
    /// 解析设备配置文件（用于设备关联升级过程）
    /// </summary>
    /// <param name="strxml">设备给的XML</param>
    /// <returns>升级配置文件实体</returns>
    public static ProductAndFirmwareInfo XmlParseForBrirerelDeviceCfg(string strxml)
    {
        ProductAndFirmwareInfo pAndFI = new ProductAndFirmwareInfo();
        try
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(strxml);
            // The product is the root's first child, and its id, enforce_time and version
            // attributes are required. A missing one gives a null attribute whose Value throws,
            // and then the whole call returns null.
            XmlNode node = xmldoc.DocumentElement.FirstChild;

            XmlAttribute xatt = node.Attributes["id"];
            pAndFI.ProductID = xatt.Value;

            xatt = node.Attributes["enforce_time"];
            pAndFI.EnforceTime = xatt.Value;

            // 产品版本
            xatt = node.Attributes["version"];
            pAndFI.ProductVersion = xatt.Value;

            // 模块
            foreach (XmlNode temp in node.ChildNodes)
            {
                // A text or comment child has no attributes and is not a module.
                XmlAttributeCollection attrs = temp.Attributes;
                if (attrs == null)
                    continue;

                ModuleInfo modelInf = new ModuleInfo();
                // Module attributes are optional, and an absent one leaves its field null.
                if (attrs["id"] != null)
                {
                    modelInf.ModuleID = attrs["id"].Value;
                }
                if (attrs["version"] != null)
                {
                    modelInf.ModuleVersion = attrs["version"].Value;
                }
                if (attrs["size"] != null)
                {
                    modelInf.ModuleSize = attrs["size"].Value;
                }
                if (attrs["md5"] != null)
                {
                    modelInf.Md5 = attrs["md5"].Value;
                }
                if (attrs["type"] != null)
                {
                    modelInf.ModuleType = attrs["type"].Value;
                }
                if (attrs["name"] != null)
                {
                    modelInf.ModuleName = attrs["name"].Value;
                }

                // The firmware name comes from the element's text content, not from an attribute.
                modelInf.ModuleFirmwName = temp.InnerText;

                pAndFI.ListModules.Add(modelInf);
            }
            return pAndFI;
        }
        catch (System.Exception e)
        {
            Shell.WriteLine("XmlParse Error: {0}", e.Message);
            // Any failure returns null rather than a partly filled object, so callers must check
            // for null.
            return null;
        }
    }

    /// <summary>
    /// 解析GosApp config 内容
    /// </summary>
    public static string XmlParseAppConfig(string strxml)
    {
        string strVersion = null;
        try
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(strxml);
            // The version is on the first child of the root's first child. Any missing step or
            // attribute lands in the catch, and the method then returns null.
            strVersion = xmldoc.DocumentElement.FirstChild.FirstChild.Attributes["version"].Value;
        }
        catch (System.Exception e)
        {
            Shell.WriteLine("XmlParse Error: {0}", e.Message);
        }

        return strVersion;
    }

    public static bool XmlParseLoaclUpdate(string strpath)
    {
        bool bflag = false;
        string strswitch = null;
        try
        {
            XmlDocument xmldoc = new XmlDocument();
            // strpath is a file path to load, unlike the other parsers, which take XML text.
            xmldoc.Load(strpath);

            strswitch = xmldoc.DocumentElement.FirstChild.Attributes["switch"].Value;
            // Only y or Y turns the switch on. Any other value, a missing file, bad XML or a
            // missing attribute all return false.
            if (strswitch == "y" || strswitch == "Y")
            {
                bflag = true;
            }
        }
        catch (System.Exception e)
        {
            Shell.WriteLine("XmlParse Error: {0}", e.Message);
        }

        return bflag;
    }
}

public static class Utility
{
    public static byte[] StrcutToBytes(object structObj)
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(structObj);
        byte[] bytes = new byte[size];
        System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
        try
        {
            // fDeleteOld is false because the block from AllocHGlobal is new and holds no old
            // structure to free. The finally frees the block even if marshalling throws.
            System.Runtime.InteropServices.Marshal.StructureToPtr(structObj, ptr, false);
            System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, size);
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        }
        return bytes;
    }

    /// <summary>
    /// Reads a struct of type at offset; bytes missing past the end of the buffer read as 0.
    /// </summary>
    public static object BytesToStruct(byte[] bytes, int offset, System.Type type)
    {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(type);
        byte[] raw = new byte[size];
        // Bytes are staged in a zeroed buffer, so a short source fills only part of the struct.
        // With size 8, a 10-byte array and offset 6, four bytes are copied and the last four stay
        // 0. An offset equal to bytes.Length gives an all-zero struct.
        System.Array.Copy(bytes, offset, raw, 0, System.Math.Max(0, System.Math.Min(size, bytes.Length - offset)));
        System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
        try
        {
            System.Runtime.InteropServices.Marshal.Copy(raw, 0, ptr, size);
            return System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, type);
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        }
    }

    /// <summary>
    /// The length bits of value from bit start: BitFormOneByte(0x61, 5, 3) is 3.
    /// </summary>
    public static byte BitFormOneByte(byte value, int start, int length)
    {
        return (byte)((value >> start) & ((1 << length) - 1));
    }

    /// <summary>
    /// Upper-case hex with a space after every n bytes.
    /// </summary>
    public static string hex2string(byte[] data, int n)
    {
        var sb = new System.Text.StringBuilder();
        for (int i = 0; data != null && i < data.Length; i++)
        {
            sb.Append(data[i].ToString("X2"));
            // A space follows each full group of n bytes except the last, so n = 2 and bytes 0A 1B
            // 2C give 0A1B 2C. n must not be zero, because zero throws DivideByZeroException once
            // data has a byte. Null data gives an empty string.
            if ((i + 1) % n == 0 && i + 1 < data.Length)
            {
                sb.Append(' ');
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// 0x01020304 gives "1.2.3.4".
    /// </summary>
    public static string MakeLongVersionStr(uint version)
    {
        return string.Format("{0}.{1}.{2}.{3}", version >> 24, (version >> 16) & 0xFF, (version >> 8) & 0xFF, version & 0xFF);
    }

    public static uint MakeLongVersionInt(string version)
    {
        uint value = 0;
        foreach (string part in version.Split('.'))
        {
            value = (value << 8) | byte.Parse(part);
        }
        return value;
    }
}
