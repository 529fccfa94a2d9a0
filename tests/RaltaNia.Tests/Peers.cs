using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>
/// Starts the program's services once, as App.OnStartup does, and pumps the main-thread queue as
/// the UI thread does.
/// </summary>
public class ServicesFixture
{
    public ServicesFixture()
    {
        ServiceManager.Instance.Init();
        ServiceManager.Instance.Run();
        var dm = DeviceManager.Instance;
    }

    public static bool Pump(Func<bool> done, int timeoutMs = 8000)
    {
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < timeoutMs)
        {
            MainThreadEventCenter.Instance.Run();
            if (done())
            {
                return true;
            }
            Thread.Sleep(10);
        }
        return false;
    }

    /// <summary>
    /// Records the events of one id posted to the main thread while in use.
    /// </summary>
    public static System.Collections.Generic.List<T> Listen<T>(int id) where T : BaseEvent
    {
        var list = new System.Collections.Generic.List<T>();
        MainThreadEventCenter.Instance.AddEvent<T>(id, ev => list.Add(ev));
        return list;
    }

    public static string Stub(string name)
    {
        string bin = AppContext.BaseDirectory.TrimEnd('/');
        string config = Path.GetFileName(Path.GetDirectoryName(bin));
        string root = Path.GetFullPath(Path.Combine(bin, "../../../../.."));
        return Path.Combine(root, "stubs", name, "bin", config, "net10.0", name + ".dll");
    }

    public static Process Start(string file, string args)
    {
        var info = new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true };
        return Process.Start(info);
    }
}

[CollectionDefinition("devices")]
public class DevicesCollection : ICollectionFixture<ServicesFixture>
{
}

/// <summary>
/// One DeviceSim joined through a socat pty pair: DeviceSim on one end, the other announced to the
/// serial service with a PortArriveEvent.
/// </summary>
public class Peer : IDisposable
{
    public readonly string Name;
    public readonly string Port;
    Process socat, sim;

    public Peer(string kind)
    {
        Name = kind;
        string dir = Path.Combine(Path.GetTempPath(), "raltania-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Port = Path.Combine(dir, "A");
        string far = Path.Combine(dir, "B");
        socat = ServicesFixture.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={far}");
        SpinWait.SpinUntil(() => File.Exists(Port) && File.Exists(far), 5000);
        sim = ServicesFixture.Start("dotnet", $"\"{ServicesFixture.Stub("DeviceSim")}\" {far} {kind}");
        ServiceManager.Instance.m_svcArr[ID.SERVICE.COM].PostEvent(new PortArriveEvent(Port));
        Assert.True(ServicesFixture.Pump(() => DeviceManager.Instance.bExist(kind)), kind + " was not named");
    }

    /// <summary>
    /// Ends the pair and waits until the program has seen the device go.
    /// </summary>
    public void Unplug()
    {
        if (socat.HasExited)
        {
            return;
        }
        sim.Kill();
        // TERM, not KILL, so that socat removes its links as a pulled device goes.
        Process.Start("kill", "-TERM " + socat.Id).WaitForExit();
        socat.WaitForExit();
        ServicesFixture.Pump(() => !DeviceManager.Instance.bExist(Name));
    }

    public void Dispose()
    {
        Unplug();
    }
}
