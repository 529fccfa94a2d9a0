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
    public static readonly string ServerPort = FreePort();
    public static Process Server;

    public ServicesFixture()
    {
        Environment.SetEnvironmentVariable("RALTANIA_SERVER", "http://127.0.0.1:" + ServerPort + "/");
        StartServer();
        ServiceManager.Instance.Init();
        ServiceManager.Instance.Run();
        var dm = DeviceManager.Instance;
    }

    static string FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port.ToString();
    }

    public static void StartServer()
    {
        Server = Start("dotnet", $"\"{Stub("FirmwareServer")}\" {ServerPort}");
        Server.StandardOutput.ReadLine();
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
    /// Records the events of one id posted to the main thread until disposed.
    /// </summary>
    public static Listener<T> Listen<T>(int id) where T : BaseEvent
    {
        return new Listener<T>(id);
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
    readonly string far;
    Process socat, sim;

    public Peer(string kind)
    {
        Name = kind;
        string dir = Path.Combine(Path.GetTempPath(), "raltania-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Port = Path.Combine(dir, "A");
        far = Path.Combine(dir, "B");
        socat = ServicesFixture.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={far}");
        SpinWait.SpinUntil(() => File.Exists(Port) && File.Exists(far), 5000);
        sim = ServicesFixture.Start("dotnet", $"\"{ServicesFixture.Stub("DeviceSim")}\" {far} {kind}");
        ServiceManager.Instance.m_svcArr[ID.SERVICE.COM].PostEvent(new PortArriveEvent(Port));
        Assert.True(ServicesFixture.Pump(() => DeviceManager.Instance.bExist(kind)), kind + " was not named");
    }

    /// <summary>
    /// Starts the device again on the same port, as a reset does: the port stays, what the device
    /// was sent is gone.
    /// </summary>
    public void Restart()
    {
        sim.Kill();
        sim.WaitForExit();
        sim = ServicesFixture.Start("dotnet", $"\"{ServicesFixture.Stub("DeviceSim")}\" {far} {Name}");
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

public class Listener<T> : System.Collections.Generic.List<T>, IDisposable where T : BaseEvent
{
    readonly int id;
    readonly Action<T> handler;

    public Listener(int id)
    {
        this.id = id;
        handler = Add;
        MainThreadEventCenter.Instance.AddEvent(id, handler);
    }

    public void Dispose()
    {
        MainThreadEventCenter.Instance.RemoveDelEvent(id, handler);
    }
}
