using System;
using System.Collections.Generic;
using System.Diagnostics;
/// <summary>
/// core event center
/// 主线程事件管理，而不是全部事件
/// </summary>
public class MainThreadEventCenter
{
    private static MainThreadEventCenter instance = null;
    /// <summary>
    /// The same lock guards creation of the instance and every access to m_queEvent, so posting
    /// threads and Run never touch the queue at the same time.
    /// </summary>
    private static object m_lock = new object();
    public int ServiceID = 0;
    /// <summary>
    /// Serves both as the number of event id slots in m_funArr (valid ids 0 to 999) and as the
    /// queue length above which PostEvent logs a warning.
    /// </summary>
    public const int MAX_QUE_EVENT_NUM = 1000;
    public string ServiceName = "MainThreadEventCenter";
    /// <summary>
    /// event queue
    /// </summary>
    private Queue<BaseEvent> m_queEvent = new Queue<BaseEvent>();
    /// <summary>
    /// key:eventid value:delegate
    /// 事件派发
    /// </summary>
    private Delegate[] m_funArr = new Delegate[MAX_QUE_EVENT_NUM];
    /// <summary>
    /// the construction
    /// to make sure that this class is single instance object
    /// </summary>
    private MainThreadEventCenter()
    {

        Init();
    }
    /// <summary>
    ///  make sure that this class has onlye one instance!!!
    /// </summary>
    public static MainThreadEventCenter Instance
    {
        get
        {
            // The outer check skips the lock once the instance exists. The inner check stops two
            // threads that both saw null from each building an instance.
            if (instance == null)
            {
                lock (m_lock)
                {
                    if (instance == null)
                        instance = new MainThreadEventCenter();
                }

            }
            return instance;
        }
    }
    /// <summary>
    /// init
    /// </summary>
    protected void Init()
    {

    }

    /// <summary>
    /// add the event and regist the delegate
    /// </summary>
    public void AddEvent(int id, Delegate del)
    {
        if (m_funArr[id] == null)
        {
            m_funArr[id] = del;
        }
        else
        {
            // Later handlers are chained onto the first, so every handler registered for an id
            // runs, in registration order.
            m_funArr[id] = Delegate.Combine(m_funArr[id], del);
        }
    }
    public void AddEvent<T>(int id, Action<T> del)
    {
        AddEvent(id, (Delegate)del);
    }
    /// <summary>
    /// remove 
    /// </summary>
    public void RemoveEvent(int id)
    {
        if (m_funArr[id] != null)
        {
            // Drops every handler registered for this id, not just one.
            m_funArr[id] = null;
        }
    }
    /// <summary>
    /// remove
    /// </summary>
    public void RemoveDelEvent(int id, Delegate del)
    {
        if (m_funArr[id] != null)
        {
            // Removes only del; the slot becomes null once no handler is left.
            m_funArr[id] = Delegate.Remove(m_funArr[id], del);
        }
    }
    /// <summary>
    /// 通过主线程派发给service的事件
    /// 外界不会直接调用
    /// </summary>
    public void PostEvent(BaseEvent ev)
    {
        lock (m_lock)
        {
            m_queEvent.Enqueue(ev);
            // The event stays queued even past the limit; only a log line is written.
            if (m_queEvent.Count > MAX_QUE_EVENT_NUM)
            {
                Shell.WriteLine(Shell.Level_Warning, "{0} : Queue is full", ServiceName);
            }
        }
    }
    /// <summary>
    /// 发送给指定的服务事件. 通过跳转主线程抛出后
    /// </summary>
    public void PostServiceEvent(int serviceID, BaseEvent ev)
    {
        ServiceManager serviceManager = ServiceManager.Instance;
        // Ids out of range, or with no registered service, are dropped without a message.
        if (serviceID >= 0 && serviceID < serviceManager.m_svcArr.Length && serviceManager.m_svcArr[serviceID] != null)
        {
            ServiceManager.Instance.m_svcArr[serviceID].PostEvent(ev);
        }
    }
    /// <summary>
    /// get the first event
    /// </summary>
    /// <returns></returns>
    private BaseEvent GetEvent()
    {
        lock (m_lock)
        {
            // Returns null when the queue is empty, which Run takes as its stop signal.
            if (m_queEvent.Count > 0)
                return m_queEvent.Dequeue();
        }
        return null;
    }
    /// <summary>
    /// unit 
    /// </summary>
    private void SendEvent(BaseEvent ev)
    {
        try
        {
            // Ids at or above the limit, or with no handler, are skipped. A handler exception is
            // logged here so the remaining queued events still get dispatched.
            if (ev.id < MAX_QUE_EVENT_NUM && m_funArr[ev.id] != null)
            {
                m_funArr[ev.id].DynamicInvoke(ev);
                //every thread has queue and this method is running in the MAIN THREAD
            }
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Error, ex.StackTrace); //输出错误栈
        }
    }
    /// <summary>
    /// do in update
    /// </summary>
    public void Run()
    {

            // Drains until the queue is empty, so events that handlers post during this call are
            // dispatched in the same call.
            while (true)
            {
                BaseEvent be = GetEvent();
                if (be == null)
                {
                    break;
                }
                SendEvent(be);//send each event
            }
  
    }

}
