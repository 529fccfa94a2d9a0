using System;
using System.Net.Http;

/// <summary>
/// Download service (slot 8): product configs, the program's own config and firmware images from
/// the firmware server, whose address is RALTANIA_SERVER (default http://127.0.0.1:8080/).
/// Every failure posts its result event with null.
/// </summary>
public class DownloadService : BaseService
{
    private HttpClient m_client;
    private string m_server;

    protected override void Init()
    {
        base.Init();
        m_server = Environment.GetEnvironmentVariable("RALTANIA_SERVER") ?? "http://127.0.0.1:8080/";
        if (!m_server.EndsWith("/"))
        {
            m_server += "/";
        }
        m_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        AddEvent(EventID.CMD_CONFIG_DOWNLOAD, new Action<ConfigDownloadEvent>(OnConfigDownload));
        AddEvent(EventID.CMD_APPCONOFIG_DOWNLOAD, new Action<AppConfigDownloadEvent>(OnAppConfigDownload));
        AddEvent(EventID.CMD_FIRMWARE_DOWNLOAD, new Action<FirmwareDownloadEvent>(OnFirmwareDownload));
    }

    private string GetConfig(string id, string version)
    {
        try
        {
            return m_client.GetStringAsync(m_server + id + "/" + version + "/config.xml").GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Error, "配置下载失败:{0}", ex.Message);
            return null;
        }
    }

    private void OnConfigDownload(ConfigDownloadEvent ev)
    {
        string xml = ev.StrXml ?? GetConfig(ev.ProductId, ev.ProductVersion);
        ProductAndFirmwareInfo cfg = xml == null ? null : XmlDeviceConfigParse.XmlParseForBrirerelDeviceCfg(xml);
        MainThreadEventCenter.Instance.PostEvent(new ConfigDownloadedEvent(cfg));
    }

    private void OnAppConfigDownload(AppConfigDownloadEvent ev)
    {
        string xml = GetConfig(ev.AppId, ev.AppVersion);
        MainThreadEventCenter.Instance.PostEvent(new AppConfigDownloadedEvent(xml == null ? null : XmlDeviceConfigParse.XmlParseAppConfig(xml)));
    }

    /// <summary>
    /// Referee modules are stored under firmwares/ by their module id and version; the UWB and
    /// motor pages use firmware.bin.enc.
    /// </summary>
    private void OnFirmwareDownload(FirmwareDownloadEvent ev)
    {
        string name = ev.ModuleId + "_" + ev.ModuleVersion;
        byte[] cache = null;
        try
        {
            cache = m_client.GetByteArrayAsync(m_server + ev.ProductId + "/" + ev.ProductVersion + "/" + name + ".bin.enc").GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Error, "固件下载失败:{0}", ex.Message);
        }
        MainThreadEventCenter.Instance.PostEvent(new FirmwareDownloadedEvent(cache, ev.ProductId == DataManager.RefereeProductID ? name : null));
    }
}
