/// <summary>
/// Keeps one ConfigManager object, created by the Instance getter the first time it is read; the
/// private constructor blocks other creation, and the class holds no other state.
/// </summary>
public class ConfigManager
{
    #region Variable
    private  static ConfigManager m_instance=null;
    #endregion
    #region Functions
    /// <summary>
    /// construction
    /// </summary>
    private ConfigManager()
    {

    }
    /// <summary>
    /// The instance of ConfigManager !!!
    /// 
    /// </summary>
    public static ConfigManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ConfigManager();
            }
            return m_instance;
        }
    }
    #endregion

}
