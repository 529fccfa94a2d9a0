/*
 * Exercises serial device handling against simulated peers. Each Peer plugs in a named device such
 * as motor, uwb or mainboard while it is alive. Most facts follow one pattern: note a timestamp
 * field on DataManager, send a request through DeviceManager, pump until that timestamp changes,
 * then check the parsed fields. A few facts instead listen for the events the services post. The
 * frame test calls SerialPortService.CutFrame directly on a byte list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaNoAssistant;
using Xunit;

[Collection("devices")]
public class SerialTests
{
    DataManager data = DataManager.Instance;
    DeviceManager dm = DeviceManager.Instance;

    [Fact]
    public void MotorIsNamedListedAndExists()
    {
        // Both listeners are created before the peer is plugged in, so the notice raised by
        // plugging it in is captured.
        using var notified = ServicesFixture.Listen<NotifyDevicePageEvent>(EventID.CMD_NOTIFYDEVICEPAGE);
        using var legal = ServicesFixture.Listen<AskLegalPortsEvent>(EventID.CMD_ASKLEGALPORTS);
        using (new Peer("motor"))
        {
            // This is checked without pumping, so the device page notice must already have arrived
            // when the Peer constructor returns.
            Assert.Contains(notified, ev => ev.LegalDevices.Contains("motor"));
            // The request carries no device list; the answer comes back as the same event type
            // with LegalDevices filled in.
            ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new AskLegalPortsEvent(null));
            Assert.True(ServicesFixture.Pump(() => legal.Any(ev => ev.LegalDevices.Contains("motor"))));
            Assert.True(dm.bExist("motor"));
        }
    }

    [Fact]
    public void MotorInfoParametersAndDataExchange()
    {
        using var items = ServicesFixture.Listen<ModuleItemObjectEvent>(EventID.CMD_MODULEITEM_OBJECT);
        using var acks = ServicesFixture.Listen<MotorBaseSetAckEvent>(EventID.CMD_MOTOR_BASESET_ACK);
        using (new Peer("motor"))
        {
            // Item events from plugging in are dropped, so items[0] answers this check.
            items.Clear();
            DateTime before = data.CheckTime;
            dm.CheckAllDeviceInfo("motor");
            Assert.True(ServicesFixture.Pump(() => data.CheckTime != before && items.Count > 0));
            Assert.Equal("1.0.0.1", Utility.MakeLongVersionStr(data.App_version));
            Assert.Equal("1.0.0.0", Utility.MakeLongVersionStr(data.Loader_version));
            Assert.Equal(0x91, data.Cpu_id[0]);
            Assert.Equal(("motor", (byte)0x09, (byte)1), (data.ProductInfo.ProductName, data.ProductInfo.ProductType, data.ProductInfo.SubModuleID));
            // DicDeviceIDs is keyed by device name and holds the same CPU id that the info reply
            // gave.
            Assert.Equal(data.Cpu_id, data.DicDeviceIDs["motor"]);
            Assert.Equal("motor", items[0].ModuleName);

            // The first and last arguments are not read back; the other five return in order as
            // the bs fields.
            dm.SetMotorBasicInfo(1, 3, 2, 120, 15, 7000, 1);
            Assert.True(ServicesFixture.Pump(() => acks.Count > 0));
            Assert.Equal(0, acks[0].Ack);
            before = data.BasicCheckTime;
            dm.CheckMotorBasicInfo();
            Assert.True(ServicesFixture.Pump(() => data.BasicCheckTime != before));
            Assert.Equal((3, 2, 120, 15, 7000), ((int)data.bsDeviceCode, (int)data.bsPwm_model, (int)data.bsPwm_SpeedP, (int)data.bsPwm_SpeedI, (int)data.bsPwm_UserMaxSpeed));

            // Setting the recode to 0xFF first makes the wait below succeed only on a new 0 reply.
            data.AdvanceParaSetRecode = 0xFF;
            dm.SetMotorAdvanceInfo(1, 2000, 1500, 6000);
            Assert.True(ServicesFixture.Pump(() => data.AdvanceParaSetRecode == 0));
            before = data.AdvanceCheckTime;
            dm.CheckMotorAdvanceInfo();
            Assert.True(ServicesFixture.Pump(() => data.AdvanceCheckTime != before));
            // The three limits read back in the order SetMotorAdvanceInfo took them.
            Assert.Equal((2000, 1500, 6000), ((int)data.adVlimit, (int)data.adElimit, (int)data.adSlimit));

            int points = data.edQuepoints.Count;
            before = data.DataExchangeTime;
            dm.DataExchange(1, 1, 1000);
            Assert.True(ServicesFixture.Pump(() => data.DataExchangeTime != before));
            Assert.Equal(500, data.edSpeed);
            Assert.Equal(2400, data.edVoltage);
            // Each data exchange reply adds exactly one point to edQuepoints.
            Assert.Equal(points + 1, data.edQuepoints.Count);
        }
    }

    [Fact]
    public void UwbAnchorsPositionModeAndCalibration()
    {
        using (new Peer("uwb"))
        {
            // The set is not awaited; the get sent after it reads the stored values back, and
            // SetAnchAck is expected to be 0 by the time that reply has been handled.
            dm.SetUWBAnchPos(2, 300, -200, 150);
            DateTime before = data.anchTime;
            dm.GetUWBAnchPos(2);
            Assert.True(ServicesFixture.Pump(() => data.anchTime != before));
            Assert.Equal((2, 300, -200, 150), ((int)data.anchId, (int)data.anchX, (int)data.anchY, (int)data.anchZ));
            Assert.Equal(0, data.SetAnchAck);

            before = data.modTime;
            dm.GetUWBPosYaW(0);
            Assert.True(ServicesFixture.Pump(() => data.modTime != before));
            // The computed position must lie about 100 from anchor 2 at (300, -200);
            // modInfoDist[2] shows the same distance, so the distance array is indexed by anchor
            // id.
            double r = Math.Sqrt(Math.Pow(data.modInfoX - 300, 2) + Math.Pow(data.modInfoY + 200, 2));
            Assert.InRange(r, 98, 102);
            Assert.Equal(6, data.modInfoDist.Length);
            Assert.InRange(data.modInfoDist[2], 98, 102);

            before = data.SetWorkModeAckTime;
            DateTime calib = data.SetCalibAckTime;
            // Both commands are sent back to back and awaited together, each through its own ack
            // time.
            dm.SetUWBWorkMode(1, 1);
            dm.SetImuCalib();
            Assert.True(ServicesFixture.Pump(() => data.SetWorkModeAckTime != before && data.SetCalibAckTime != calib));
            Assert.Equal((0, 0), ((int)data.SetWorkModeAck, (int)data.SetCalibAck));
        }
    }

    [Fact]
    public void MainboardModulesAndRfidCard()
    {
        using var items = ServicesFixture.Listen<ModuleItemObjectEvent>(EventID.CMD_MODULEITEM_OBJECT);
        using var cards = ServicesFixture.Listen<RFIDReadInfoEvent>(EventID.CMD_RFID_READ);
        using (new Peer("mainboard"))
        {
            items.Clear();
            dm.CheckAllDeviceInfo("mainboard");
            // Ordinal sorting puts RFID before mainboard, because uppercase R (0x52) sorts before
            // lowercase m (0x6D).
            Assert.True(ServicesFixture.Pump(() => items.Count >= 5));
            Assert.Equal(new[] { "RFID", "mainboard", "strike", "uwb_ref" }, items.Select(i => i.ModuleName).Distinct().OrderBy(n => n, StringComparer.Ordinal));
            ModuleItem rfid = items.First(i => i.ModuleName == "RFID").ModuleItem;

            var to = new module_property_t { type = rfid.ModuleType, id = rfid.ModuleId };
            var robot = new CRobot_property_t { type = rfid.Robot.type, id = rfid.Robot.id };
            // The first byte becomes cardtype (0x42), the second duritiontime (30), and the
            // remaining five bytes the property array.
            byte[] card = { 0x42, 30, 0, 5, 0, 100, 0, 0 };
            dm.RFID_WRITE("RFID", to, robot, card);
            // The read is sent right after the write without waiting, and it must return the
            // written card.
            dm.RFID_Read_Req("RFID", to, robot);
            Assert.True(ServicesFixture.Pump(() => cards.Count > 0));
            Assert.Equal((0x42, 30), ((int)cards[0].arryinfo.cardtype, (int)cards[0].arryinfo.duritiontime));
            Assert.Equal(new byte[] { 5, 0, 100, 0, 0 }, cards[0].arryinfo.property);
            // 0x04 is the module type that GetKeyTypeName names RFID.
            Assert.Equal(0x04, cards[0].module.type);
        }
    }

    [Fact]
    public void FramesWithBadCrcAreDroppedAndSplitFramesJoined()
    {
        byte[] frame = ProtocalManager.CommonCheckDevicePackage();
        var buffer = new List<byte> { 0x00, 0x5A };
        buffer.AddRange(frame.Take(5));
        // With two stray bytes and only part of a frame, nothing is cut and the bytes stay
        // buffered.
        Assert.Null(SerialPortService.CutFrame(buffer));
        buffer.AddRange(frame.Skip(5));
        Assert.Equal(frame, SerialPortService.CutFrame(buffer));
        // Cutting removes the stray leading bytes as well as the frame itself.
        Assert.Empty(buffer);

        byte[] bad = (byte[])frame.Clone();
        // Flipping the last byte makes the frame fail its check; one call skips it and returns the
        // good frame behind it, and the next call finds nothing left.
        bad[bad.Length - 1] ^= 0xFF;
        buffer.AddRange(bad);
        buffer.AddRange(frame);
        Assert.Equal(frame, SerialPortService.CutFrame(buffer));
        Assert.Null(SerialPortService.CutFrame(buffer));
    }

    [Fact]
    public void UnpluggedCurrentDeviceIsDroppedAndLost()
    {
        using var notified = ServicesFixture.Listen<NotifyDevicePageEvent>(EventID.CMD_NOTIFYDEVICEPAGE);
        using var lost = ServicesFixture.Listen<LostConnectEvent>(EventID.CMD_LOSTCONNECT);
        // The peer is not disposed; it is unplugged below instead.
        var peer = new Peer("uwb");
        ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new TellCurrentDeviceEvent("uwb"));
        notified.Clear();
        peer.Unplug();
        // bExist is already false right after Unplug returns, while the lost-connection event
        // needs pumping and must arrive exactly once.
        Assert.False(dm.bExist("uwb"));
        Assert.True(ServicesFixture.Pump(() => lost.Count == 1));
        Assert.DoesNotContain("uwb", notified.Last().LegalDevices);
        // Clearing the current device keeps later tests from being affected by it.
        ServiceManager.Instance.m_svcArr[(int)SERVICE_ID.MAIN_THREAD].PostEvent(new TellCurrentDeviceEvent(null));
    }
}
