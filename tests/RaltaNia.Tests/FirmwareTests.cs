/*
 * Drives firmware downloads and uploads end to end against the fixture's update server and
 * simulated serial peers. Results arrive as events that the singleton managers post. Every helper
 * therefore registers a listener first, then starts the request, then pumps until the expected
 * event arrives. The "devices" collection keeps these tests from running alongside SerialTests,
 * since both share DataManager and the managers. One test kills and restarts the server, so it
 * restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[Collection("devices")]
public class FirmwareTests
{
    DataManager data = DataManager.Instance;

    static ConfigDownloadedEvent GetConfig(string product)
    {
        // The listener exists before the request is sent, so a reply that arrives at once is not
        // missed; disposing it at the end of the method stops collecting.
        using var configs = ServicesFixture.Listen<ConfigDownloadedEvent>(EventID.CMD_CONFIG_DOWNLOADED);
        UpdageManager.Instance.GetProductConfig(product, "0.0.0.0");
        Assert.True(ServicesFixture.Pump(() => configs.Count > 0));
        return configs[0];
    }

    /// <summary>
    /// Uploads path to the motor and returns the progress reported and the result.
    /// </summary>
    static (float[] progress, int result) Upload(string name, string path, int timeoutMs = 15000, Action<Listener<DeviceUpdateAckEvent>> whileRunning = null)
    {
        using var acks = ServicesFixture.Listen<DeviceUpdateAckEvent>(EventID.CMD_UPDATE_ACK);
        using var results = ServicesFixture.Listen<DeviceUpdateRESEvent>(EventID.CMD_UPDATE_RES);
        UpdageManager.Instance.UpdateDevice(name, path, DataManager.Instance.Commom_Robot, new byte[12]);
        // The callback runs after the upload has started and gets the live ack list, so it can
        // wait for the first ack and then interfere with the running upload.
        whileRunning?.Invoke(acks);
        // An ack with recode 0xff ends the wait early, as the upload then never produces a result;
        // the missing file case below reports exactly that.
        ServicesFixture.Pump(() => results.Count > 0 || acks.Any(a => a.recode == 0xff), timeoutMs);
        // The extra 300 ms lets any late, duplicate result arrive, so the check that at most one
        // result came is meaningful.
        ServicesFixture.Pump(() => false, 300);
        Assert.True(results.Count <= 1);
        // A 0xff ack shows up as progress -1, and a result of -1 means no result event came at
        // all.
        return (acks.Select(a => a.recode == 0xff ? -1 : a.updateProgress).ToArray(), results.Count == 0 ? -1 : results[0].Result);
    }

    static string MotorVersion()
    {
        // CheckTime changes when a device info reply is handled, so comparing it with the value
        // from before the request proves the version read is fresh.
        DateTime before = DataManager.Instance.CheckTime;
        DeviceManager.Instance.CheckAllDeviceInfo("motor");
        Assert.True(ServicesFixture.Pump(() => DataManager.Instance.CheckTime != before));
        return Utility.MakeLongVersionStr(DataManager.Instance.App_version);
    }

    [Fact]
    public void RefereeConfigAndFirmwareDownload()
    {
        var cfg = GetConfig("referee").ProductCfgObj;
        Assert.Equal(new[] { "mainboard", "RFID", "strike", "uwb_ref" }, cfg.ListModules.Select(m => m.ModuleID));
        // DataManager keeps the very object that the config event carried, not a copy.
        Assert.Same(cfg, data.FirmwareConfigObj);

        // Removing each module's cached file and clearing BytesFirmware forces GetProductFirmware
        // to download everything again; files are named firmwares\ID_version.bin.enc.
        foreach (var m in cfg.ListModules)
        {
            File.Delete(@"firmwares\" + m.ModuleID + "_" + m.ModuleVersion + ".bin.enc");
        }
        data.BytesFirmware = null;
        UpdageManager.Instance.GetProductFirmware();
        Assert.True(ServicesFixture.Pump(() => cfg.ListModules.All(m => File.Exists(@"firmwares\" + m.ModuleID + "_" + m.ModuleVersion + ".bin.enc"))));
        Assert.NotNull(data.BytesFirmware);
        // The header is read from the start of the loaded bytes.
        var header = (firmware_file_header)Utility.BytesToStruct(data.BytesFirmware, 0, typeof(firmware_file_header));
        Assert.Equal("1.0.0.2", Utility.MakeLongVersionStr(header.firmware_version));

        // With the server stopped, a config request still raises its event, but with a null config
        // object; the finally block restarts the server for later tests.
        ServicesFixture.Server.Kill();
        ServicesFixture.Server.WaitForExit();
        try
        {
            Assert.Null(GetConfig("referee").ProductCfgObj);
        }
        finally
        {
            ServicesFixture.StartServer();
        }
    }

    [Fact]
    public void AppConfigAnswersServerVersion()
    {
        using var versions = ServicesFixture.Listen<AppConfigDownloadedEvent>(EventID.CMD_APPCONOFIG_DOWNLOADED);
        ServiceManager.Instance.m_svcArr[8].PostEvent(new AppConfigDownloadEvent(DataManager.AppID, "0.0.0.0"));
        Assert.True(ServicesFixture.Pump(() => versions.Count > 0));
        Assert.Equal("1.0.0.21", versions[0].ModuleVersion);
    }

    [Fact]
    public void UploadsEncAndPlainImagesToMotor()
    {
        using (new Peer("motor"))
        {
            GetConfig("motor");
            // The file is deleted first, so its reappearance proves a fresh download.
            File.Delete(DataManager.FirmwareName);
            UpdageManager.Instance.GetProductFirmware();
            Assert.True(ServicesFixture.Pump(() => File.Exists(DataManager.FirmwareName)));

            var (progress, result) = Upload("motor", DataManager.FirmwareName);
            Assert.Equal(0, result);
            Assert.Equal(100, progress.Last());
            // Progress must never go down and must end at 100.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal("1.0.0.2", MotorVersion());

            byte[] plain = new byte[700];
            new Random(1).NextBytes(plain);
            // The first four bytes hold 0x01000305 in little-endian order, and the motor then
            // reports that value as its version: 0x01000305 reads as 1.0.3.5.
            BitConverter.GetBytes(0x01000305u).CopyTo(plain, 0);
            File.WriteAllBytes("motor.bin", plain);
            Assert.Equal(0, Upload("motor", "motor.bin").result);
            Assert.Equal("1.0.3.5", MotorVersion());
        }
    }

    [Fact]
    public void UploadFailures()
    {
        using (var motor = new Peer("motor"))
        {
            GetConfig("motor");
            UpdageManager.Instance.GetProductFirmware();
            Assert.True(ServicesFixture.Pump(() => File.Exists(DataManager.FirmwareName)));
            byte[] image = File.ReadAllBytes(DataManager.FirmwareName);
            // Flipping one byte of the encrypted image makes the upload end with result 2.
            image[9] ^= 0xFF;
            File.WriteAllBytes("bad.bin.enc", image);
            Assert.Equal(2, Upload("motor", "bad.bin.enc").result);

            // A file that does not exist gives a single 0xff ack and no result event.
            Assert.Equal(new float[] { -1 }, Upload("motor", "missing.bin").progress);

            // After a reset the device refuses every block, as no upload was announced to it.
            File.WriteAllBytes("motor5.bin", new byte[30000]);
            // The 30000-byte image keeps the upload running long enough to restart the peer
            // between blocks; the upload then ends with 238.
            Assert.Equal(238, Upload("motor", "motor5.bin", 15000, acks =>
            {
                Assert.True(ServicesFixture.Pump(() => acks.Count > 0));
                motor.Restart();
            }).result);
        }
        // After the using block no peer is plugged in, and an upload to strike also ends with 238,
        // with a shorter wait.
        File.WriteAllBytes("strike.bin", new byte[300]);
        Assert.Equal(238, Upload("strike", "strike.bin", 10000).result);
    }

    [Fact]
    public void SecondUploadWhileRunningIsRefused()
    {
        using (new Peer("motor"))
        {
            byte[] plain = new byte[3000];
            BitConverter.GetBytes(0x01000407u).CopyTo(plain, 0);
            File.WriteAllBytes("motor2.bin", plain);
            var (progress, result) = Upload("motor", "motor2.bin", 15000,
                acks =>
                {
                    Assert.True(ServicesFixture.Pump(() => acks.Count > 0));
                    // A second UpdateDevice for the same module while the first runs must not
                    // start a parallel transfer.
                    UpdageManager.Instance.UpdateDevice("motor", "motor2.bin", DataManager.Instance.Commom_Robot, new byte[12]);
                });
            Assert.Equal(0, result);
            // Distinct, ascending progress with exactly one 100 shows that only one transfer's
            // acks arrived.
            Assert.Equal(progress.Distinct().OrderBy(p => p), progress);
            Assert.Single(progress, p => p == 100);
            Assert.Equal("1.0.4.7", MotorVersion());
        }
    }

    [Fact]
    public void CancelFreesModuleForNewUpload()
    {
        using (new Peer("motor"))
        using (var results = ServicesFixture.Listen<DeviceUpdateRESEvent>(EventID.CMD_UPDATE_RES))
        {
            byte[] plain = new byte[30000];
            // motor3.bin is written before the version bytes are copied in, so only motor4.bin
            // starts with 0x01000509, which reads as 1.0.5.9.
            File.WriteAllBytes("motor3.bin", plain);
            BitConverter.GetBytes(0x01000509u).CopyTo(plain, 0);
            File.WriteAllBytes("motor4.bin", plain);
            var cancelled = new System.Diagnostics.Stopwatch();
            var (_, result) = Upload("motor", "motor3.bin", 15000,
                acks =>
                {
                    Assert.True(ServicesFixture.Pump(() => acks.Count > 0));
                    // The stopwatch starts at the cancel, so the later wait can be measured from
                    // that moment.
                    ServiceManager.Instance.m_svcArr[(int)System_svc.UpdateSvc].PostEvent(new UpdateCancleEvent());
                    cancelled.Restart();
                    UpdageManager.Instance.UpdateDevice("motor", "motor4.bin", DataManager.Instance.Commom_Robot, new byte[12]);
                });
            // This result and version belong to the motor4 upload that started right after the
            // cancel.
            Assert.Equal(0, result);
            Assert.Equal("1.0.5.9", MotorVersion());
            // The cancelled upload's resend timer would give up about 7.5 s after the cancel.
            ServicesFixture.Pump(() => false, 8500 - (int)cancelled.ElapsedMilliseconds);
            // The results listener spans the whole test, so a late failure result from the
            // cancelled upload would appear here as a second entry.
            Assert.Equal(new[] { 0 }, results.Select(r => r.Result));
        }
    }
}
