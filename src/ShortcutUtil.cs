/*
 * Writes .lnk files through COM. A new ShellLinkCom is cast to IShellLinkW, its fields are set,
 * and its IPersistFile saves the file. TryDelete removes a shortcut and ignores failures.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

/// <summary>创建 Windows 快捷方式(.lnk)</summary>
internal static class ShortcutUtil
{
    /// <summary>
    /// Same as the full overload, with no command-line arguments.
    /// </summary>
    public static void Create(string lnkPath, string target, string workDir, string description)
    {
        Create(lnkPath, target, workDir, description, "");
    }

    /// <summary>
    /// Needs a non-blank target and creates the shortcut's folder when missing. An empty workDir
    /// becomes the target's folder. The icon is index 0 of the target, and a failure to set it is
    /// ignored.
    /// </summary>
    public static void Create(string lnkPath, string target, string workDir, string description, string arguments)
    {
        if (string.IsNullOrWhiteSpace(target))
            throw new Exception("无法创建快捷方式：目标为空");

        string dir = Path.GetDirectoryName(lnkPath);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        if (string.IsNullOrEmpty(workDir))
            workDir = Path.GetDirectoryName(target) ?? "";

        IShellLinkW link = (IShellLinkW)new ShellLinkCom();
        link.SetPath(target);
        link.SetWorkingDirectory(workDir);
        if (!string.IsNullOrEmpty(description))
            link.SetDescription(description);
        if (!string.IsNullOrEmpty(arguments))
            link.SetArguments(arguments);
        try { link.SetIconLocation(target, 0); } catch { }

        IPersistFile persist = (IPersistFile)link;
        // The same COM object serves as IPersistFile, which writes the link to lnkPath.
        persist.Save(lnkPath, true);
    }

    public static void TryDelete(string lnkPath)
    {
        try
        {
            if (File.Exists(lnkPath))
                File.Delete(lnkPath);
        }
        catch { }
    }
}

/// <summary>
/// The shell link object's IShellLinkW, with only the members ShortcutUtil calls; the
/// _VtblGap entries keep the other slots of the Windows vtable in place.
/// </summary>
[System.Runtime.InteropServices.ComImport]
[System.Runtime.InteropServices.Guid("000214F9-0000-0000-C000-000000000046")]
[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
internal interface IShellLinkW
{
    /// <summary>
    /// Declaration order is the vtable order, so reordering or removing a member would send every
    /// later call to a different native slot.
    /// </summary>
    void _VtblGap1_4();
    void SetDescription([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszName);
    void _VtblGap2_1();
    void SetWorkingDirectory([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszDir);
    void _VtblGap3_1();
    void SetArguments([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszArgs);
    void _VtblGap4_5();
    void SetIconLocation([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
    void _VtblGap5_2();
    void SetPath([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszFile);
}
