/// <summary>
/// 日志管理类
/// </summary>
public class LogManager
{
    #region Singlton
    /// <summary>
    /// construction
    /// </summary>
    private LogManager()
    {

    }

    private static LogManager m_instance;
   
    public static LogManager Instance
    {
        get
        {
            // The first read of Instance creates the object, and every later read returns the same
            // stored instance.
            if (m_instance == null)
            {
                m_instance = new LogManager();
            }
            return m_instance;
        }
    }
    #endregion
}
