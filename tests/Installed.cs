/*
 * Holds the folders, shortcut paths and registry keys that an install for the current user writes.
 * Each is resolved once, from the special folders, when the class is first used, so the tests and
 * Reset work with the same paths.
 */
using System;
using System.IO;
using Microsoft.Win32;

/// <summary>Where an install in the tests' scratch HOME lands, and a way back to none.</summary>
static class Installed
{
    public static readonly string Target = Program.DefaultInstallDir();
    public static readonly string DesktopLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "朝夕.lnk");
    public static readonly string StartupLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "朝夕.lnk");
    public static readonly string MenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "朝夕");
    public static readonly string UserData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Everyday");

    /// <summary>
    /// Works even on a profile that is already clean: false makes DeleteSubKeyTree skip a missing
    /// key, and File.Delete ignores a missing file. UserData is never removed here.
    /// </summary>
    public static void Reset()
    {
        Registry.CurrentUser.DeleteSubKeyTree(Program.UninstallKey, false);
        Registry.CurrentUser.DeleteSubKeyTree(Program.AppKey, false);
        foreach (string d in new[] { Target, MenuDir })
            if (Directory.Exists(d)) Directory.Delete(d, true);
        File.Delete(DesktopLnk);
        File.Delete(StartupLnk);
    }
}
