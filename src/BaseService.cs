/*
 * Runs a per-service event loop. Any thread may queue events under a lock, while the thread that
 * calls WorkProc runs Init once and then loops: it calls update, takes one event, and passes it to
 * the delegate stored at that event's id. An empty queue costs a 10 ms sleep, and a
 * CMD_QUIT_SERVICE event ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;

/**************************
 * BaseService
 **************************/
public abstract class BaseService
{
    public int Serviceid;
    public string ServiceName = "BaseService";

    public const int MAX_QUE_EVENT_NUM = 1000;


    // 服务初始化
    protected virtual void Init()
    {
    }

    /// <summary>
    /// The id indexes an array of EventID.MAX_EVENTID slots, so it must lie in 0 to 999. A second
    /// delegate for the same id is combined with the first, and both run in registration order.
    /// </summary>
    public void AddEvent(int id, Delegate del)
    {
        if (m_funArr[id] == null)
        {
            m_funArr[id] = del;
        }
        else
        {
            m_funArr[id] = Delegate.Combine(m_funArr[id], del);
        }
    }

    /// <summary>
    /// Clears every handler combined under this id, not only the last one added.
    /// </summary>
    public void RemoveEvent(int id)
    {
        if (m_funArr[id] != null)
        {
            m_funArr[id] = null;
        }

    }

    public void PostEvent(BaseEvent ev)
    {
        lock (m_lock)
        {

            m_queEvent.Enqueue(ev);


            // The event is kept even past the limit; only a warning is written.
            if (m_queEvent.Count > MAX_QUE_EVENT_NUM)
            {
                Shell.WriteLine(Shell.Level_Warning, "{0} : Queue is full", ServiceName);
            }
        }
    }

    // 发送事件给具体服务
    public void PostServiceEvent(int serviceID, BaseEvent ev)
    {
        ServiceManager svrMgr = ServiceManager.Instance;

        // Ids outside the service array, or empty slots, drop the event silently.
        if (serviceID >= 0 && serviceID < svrMgr.m_svcArr.Length)
        {
            if (svrMgr.m_svcArr[serviceID] != null)
            {
                ServiceManager.Instance.m_svcArr[serviceID].PostEvent(ev);
            }
        }
    }

    BaseEvent GetEvent()
    {
        lock (m_lock)
        {
            if (m_queEvent.Count > 0)
            {
                return m_queEvent.Dequeue();
            }
        }

        return null;
    }


    void SendEvent(BaseEvent ev)
    {
        try
        {
            if (ev.id < EventID.MAX_EVENTID)
            {
                if (m_funArr[ev.id] != null)
                {
                    m_funArr[ev.id].DynamicInvoke(ev);
                }
            }
        }
        catch (Exception ex)
        {

            // Exceptions from a handler are logged and swallowed so the loop keeps running.
            // Handlers later in a combined delegate are skipped for that event.
            Shell.WriteLine(Shell.Level_Error, ex.Message);
            return;
        }
    }

    public void WorkProc()
    {
        Init();
        Run();
    }
    protected virtual void update()
    {
    }
    private void Run()
    {
        while (true)
        {
            update();
            BaseEvent ev = GetEvent();
            if (ev == null)
            {
                System.Threading.Thread.Sleep(10);
                continue;

            }
            // Quit is checked before dispatch, so no handler sees it, and events still queued
            // behind it are never processed.
            if (ev.id == EventID.CMD_QUIT_SERVICE)
            {
                break;
            }

            SendEvent(ev);

        }
    }

    private object m_lock = new object();
    private Queue<BaseEvent> m_queEvent = new Queue<BaseEvent>();

    private Delegate[] m_funArr = new Delegate[EventID.MAX_EVENTID];
}
