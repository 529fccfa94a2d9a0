/*
 * Writes coloured debug lines to a console window that CreateConsole allocates and ReleaseConsole
 * frees through kernel32. The level overloads pick a colour from the four level constants, print,
 * then restore gray. The plain overloads print in whatever colour is current. App calls
 * CreateConsole at startup and ReleaseConsole at exit.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Debug console output. Every method does nothing unless DataManager.Instance.BTestFlag is set,
/// which Main sets for the -brirerel switch.
/// </summary>
public static class Shell
{
    public const int Level_Normal = 0;
    public const int Level_Warning = 1;
    public const int Level_Error = 2;
    public const int Level_Suc = 3;

    /// <summary>
    /// Aliases for two of the levels, so either name can be passed as a level.
    /// </summary>
    public static class LogType
    {
        public const int INFO = Level_Normal;
        public const int ERROR = Level_Error;
    }

    [DllImport("kernel32.dll")]
    private static extern bool AllocConsole();
    [DllImport("kernel32.dll")]
    private static extern bool FreeConsole();

    public static void CreateConsole()
    {
        if (DataManager.Instance.BTestFlag)
        {
            Shell.AllocConsole();
        }
    }

    public static void ReleaseConsole()
    {
        if (DataManager.Instance.BTestFlag)
        {
            Shell.FreeConsole();
        }
    }

    public static void WriteLine(string str)
    {
        if (DataManager.Instance.BTestFlag)
        {
            Console.WriteLine(str);
        }
    }

    public static void WriteLine(string str, params object[] args)
    {
        if (DataManager.Instance.BTestFlag)
        {
            Console.WriteLine(str, args);
        }
    }

    public static void WriteLine(int level, string str)
    {
        if (DataManager.Instance.BTestFlag)
        {
            // Passing str as the argument to {0} keeps any braces in it from being read as format
            // items, so a{b} prints as written instead of throwing.
            WriteLine(level, "{0}", str);
        }
    }

    public static void WriteLine(int level, string format, params object[] args)
    {
        if (DataManager.Instance.BTestFlag)
        {
            switch (level)
            {
                case Level_Normal:
                    Console.ForegroundColor = ConsoleColor.Gray;
                    break;
                case Level_Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;
                case Level_Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;
                case Level_Suc:
                    Console.ForegroundColor = ConsoleColor.Green;
                    break;
                // Any unknown level, for example 7, prints in gray like Level_Normal.
                default:
                    Console.ForegroundColor = ConsoleColor.Gray;
                    break;
            }
            Console.WriteLine(format, args);

            // The colour is reset so that later output, including the plain overloads, is not left
            // tinted.
            Console.ForegroundColor = ConsoleColor.Gray;
        }
    }
}
