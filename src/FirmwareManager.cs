/*
 * Provides one FirmwareManager, created lazily through Instance, that exposes GetNewestFirmware
 * taking a product name.
 */
using System.IO.Ports;

/// <summary>
/// 关于固件文件的一切管理都在这里了(osk和本地的固件文件)
/// </summary>
public class FirmwareManager
{
    private static FirmwareManager m_instance;
    private FirmwareManager()
    {
    }
    public static FirmwareManager Instance
    {
        get
        {
            // The first read creates the object; every later read returns the stored one.
            if(m_instance==null)
            {
                m_instance = new FirmwareManager();
            }
            return m_instance;
        }
    }
    /// <summary>
    /// 获取指定产品最新的固件
    /// </summary>
    /// <param name="name">产品名字</param>
    public void GetNewestFirmware( string name)
    {}
  

}
