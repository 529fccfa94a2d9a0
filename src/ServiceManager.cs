/*
 * A lazily created, lock-guarded singleton. Init fills the slots, Run starts one background thread
 * per filled slot, and CloseAllThread stops them by posting QuitEvent to each service and joining
 * its thread in slot order.
 */
using System.Threading;

/// <summary>
/// Holds the background services by slot (5 serial, 6 update, 7 data, 8 download) and runs each
/// on a thread of its own.
/// </summary>
public class ServiceManager
{
    /// <summary>
    /// Indexed by service id; AddService sets Serviceid to the slot, so a service and its index
    /// agree.
    /// </summary>
    public BaseService[] m_svcArr = new BaseService[10];
    private Thread[] m_threads = new Thread[10];

    private static ServiceManager m_instance;
    private static object objLock = new object();

    private ServiceManager()
    {
    }

    public static ServiceManager Instance
    {
        get
        {
            lock (objLock)
            {
                if (m_instance == null)
                {
                    m_instance = new ServiceManager();
                }
                return m_instance;
            }
        }
    }

    public void Init()
    {
        AddService(ID.SERVICE.COM, new SerialPortService(), "SerialPortService");
        AddService((int)System_svc.UpdateSvc, new UpdateService(), "UpdateService");
        AddService(7, new DataService(), "DataService");
        AddService(8, new DownloadService(), "DownloadService");
    }

    private void AddService(int slot, BaseService svc, string name)
    {
        svc.Serviceid = slot;
        svc.ServiceName = name;
        m_svcArr[slot] = svc;
    }

    public void Run()
    {
        for (int i = 0; i < m_svcArr.Length; i++)
        {
            // A slot that already has a thread is skipped, so calling Run twice does not start a
            // service twice.
            if (m_svcArr[i] != null && m_threads[i] == null)
            {
                // Background threads do not keep the process alive if CloseAllThread is never
                // called.
                m_threads[i] = new Thread(m_svcArr[i].WorkProc) { IsBackground = true, Name = m_svcArr[i].ServiceName };
                m_threads[i].Start();
            }
        }
    }

    public void CloseAllThread()
    {
        for (int i = 0; i < m_svcArr.Length; i++)
        {
            if (m_threads[i] != null)
            {
                m_svcArr[i].PostEvent(new QuitEvent());
                // Join waits for that service's WorkProc to return, so shutdown waits on each
                // service in turn.
                m_threads[i].Join();
                // Clearing the entry lets a later Run start a new thread for that service.
                m_threads[i] = null;
            }
        }
    }
}
