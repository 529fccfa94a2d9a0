using System.IO;
using OxyPlot;
using RobotAssistant;
using Xunit;

public class CoreTests
{
    [Fact]
    public void VersionStringIntAndBitFields()
    {
        Assert.Equal("1.2.3.4", Utility.MakeLongVersionStr(0x01020304));
        Assert.Equal(0x0A00FF01u, Utility.MakeLongVersionInt("10.0.255.1"));
        Assert.Equal("10.0.255.1", Utility.MakeLongVersionStr(Utility.MakeLongVersionInt("10.0.255.1")));
        // 0x61 is 0110 0001, so three bits from bit 5 read 011 = 3, and five bits from bit 0 read
        // 00001 = 1.
        Assert.Equal(3, Utility.BitFormOneByte(0x61, 5, 3));
        Assert.Equal(1, Utility.BitFormOneByte(0x61, 0, 5));
    }

    [Fact]
    public void KeyTypeNameTellsUwbFromUwbRef()
    {
        // Both calls share the first value, so only the second one decides between uwb and
        // uwb_ref.
        Assert.Equal("uwb", DeviceKeys.GetKeyTypeName(0x0E, 0x21));
        Assert.Equal("uwb_ref", DeviceKeys.GetKeyTypeName(0x0E, 0x01));
        Assert.Equal("RFID", DeviceKeys.GetKeyTypeName(0x04, 0x00));
    }

    [Fact]
    public void DeviceConfigParsesModulesAndBrokenGivesNull()
    {
        var cfg = XmlDeviceConfigParse.XmlParseForBrirerelDeviceCfg(
            "<config><product id=\"referee\" version=\"0.0.0.0\" enforce_time=\"2026-01-01\">" +
            "<module id=\"RFID\" version=\"1.0.0.2\" name=\"RFID\">RFID_1.0.0.2.bin.enc</module>" +
            "<module id=\"strike\" version=\"1.0.0.3\" name=\"strike\"/></product></config>");
        // Modules keep document order, the firmware name comes from the element text, and a module
        // written as an empty element is still listed.
        Assert.Equal("referee", cfg.ProductID);
        Assert.Equal(2, cfg.ListModules.Count);
        Assert.Equal("1.0.0.3", cfg.ListModules[1].ModuleVersion);
        Assert.Equal("RFID_1.0.0.2.bin.enc", cfg.ListModules[0].ModuleFirmwName);
        // A product with no module and XML that does not parse both give null rather than an
        // exception.
        Assert.Null(XmlDeviceConfigParse.XmlParseForBrirerelDeviceCfg("<config><product id=\"x\"/></config>"));
        Assert.Null(XmlDeviceConfigParse.XmlParseForBrirerelDeviceCfg("<config"));
    }

    [Fact]
    public void LocalConfigSavesAndLoads()
    {
        string path = Path.GetTempFileName();
        CFGParse.SaveToFile(path, new LocalConfigEntity { User = "u", Passw = "p", Mappath = "map.png", Realwidth = 800, Realheight = 450 });
        var entity = CFGParse.GetLocalConfig(path);
        Assert.Equal(("u", "p", "map.png", 800, 450), (entity.User, entity.Passw, entity.Mappath, entity.Realwidth, entity.Realheight));

        // Mappath and Realwidth are absent here, and the stub's StringValue throws for a key first
        // created by reading it, so this expects GetLocalConfig to fall back to null and 0; the
        // file key Password fills Passw.
        File.WriteAllText(path, "[General]\nUser=a\nPassword=b\n");
        entity = CFGParse.GetLocalConfig(path);
        Assert.Equal(("a", "b", null, 0), (entity.User, entity.Passw, entity.Mappath, entity.Realwidth));
        File.Delete(path);
    }

    [Fact]
    public void LineGraphPointsAndAxes()
    {
        var graph = new lineGraph("speed", 1, 500, 50, -100, 100, 10);
        var line = graph.getColoredLineSeries(255, 0, 0);
        graph.addPoints(line, 1, 10);
        graph.addPoints(line, 2, 20);
        graph.removePoints(line, 1, 10);
        // removePoints drops only the point matching both coordinates, leaving (2, 20).
        Assert.Equal(new[] { new DataPoint(2, 20) }, line.Points);

        // The counter is attached through IPlotModel so the model's redraw requests reach it; each
        // axis change below must ask for exactly one.
        var view = new CountingView();
        ((IPlotModel)graph.graph).AttachPlotView(view);
        graph.changeXAxis(1, 200, 20);
        graph.changeYAxis(-500, 500, 100);
        Assert.Equal(2, view.Invalidated);
        // Axis changes replace the existing axes instead of adding to them, so the count stays at
        // two.
        Assert.Equal(2, graph.graph.Axes.Count);
        Assert.Contains(graph.graph.Axes, a => a.Minimum == -500 && a.Maximum == 500);
        graph.removeSeries(line);
        Assert.Empty(graph.graph.Series);
    }
}

/// <summary>
/// A plot view that only counts the redraws its model asks for.
/// </summary>
class CountingView : IPlotView
{
    public int Invalidated;
    public void InvalidatePlot(bool updateData) => Invalidated++;
    public PlotModel ActualModel => null;
    Model IView.ActualModel => null;
    public IController ActualController => null;
    public OxyRect ClientArea => new OxyRect(0, 0, 100, 100);
    public void HideTracker() { }
    public void HideZoomRectangle() { }
    public void SetClipboardText(string text) { }
    public void SetCursorType(CursorType cursorType) { }
    public void ShowTracker(TrackerHitResult trackerHitResult) { }
    public void ShowZoomRectangle(OxyRect rectangle) { }
}
