/*
 * Swaps the application's language resources. The XAML dictionary lang\<name>.xaml is loaded and
 * put in place of the first merged resource dictionary.
 */
using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// 语言切换
/// </summary>
public class LanguageManager
{
    private static LanguageManager m_instance;
    private LanguageManager()
    {
    }
    public static LanguageManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new LanguageManager();
            }
            return m_instance;
        }
    }
    public void LanguageChange(string FileLangName, object controlObj)
    {
        string path = FileLangName;
        ResourceDictionary langRd = null;
        try
        {
            langRd = Application.LoadComponent(new     //这里只是重新加载一下xaml文件，所以性能开销几乎可以忽略不计
                Uri("lang\\" + path + ".xaml", UriKind.Relative)) as ResourceDictionary;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
        if (langRd != null)
        {
            // The first merged dictionary must already exist for this replacement. If loading
            // fails, a message box is shown and the current resources stay in place.
            Application.Current.Resources.MergedDictionaries[0] = langRd;  //资源字典的重新赋值，也允许设置其他资源字典
        }
    }
}
