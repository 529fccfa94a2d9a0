using System;
using System.IO;

/// <summary>
/// Writes every unhandled exception to crash.log and the Shell.
/// </summary>
public static class CrashReportManager
{
    public static void InitCrashReport()
    {
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        string report = string.Format("{0} {1}", DateTime.Now, e.ExceptionObject);
        Shell.WriteLine(Shell.Level_Error, report);
        try
        {
            File.AppendAllText("crash.log", report + Environment.NewLine);
        }
        catch (Exception ex)
        {
            Shell.WriteLine(Shell.Level_Error, ex.Message);
        }
    }
}
