using System;
using System.IO;

/// <summary>创建 Windows 快捷方式(.lnk)</summary>
internal static class ShortcutUtil
{
    public static void Create(string lnkPath, string target, string workDir, string description)
    {
        Create(lnkPath, target, workDir, description, "");
    }

    public static void Create(string lnkPath, string target, string workDir, string description, string arguments)
    {
        // An empty target would produce a dead link, so it is rejected before any folder is
        // created.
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
        // The icon comes from the target's first icon resource; a failure keeps the default icon.
        try { link.SetIconLocation(target, 0); } catch { }

        IPersistFileLnk persist = (IPersistFileLnk)link;
        // Writing the .lnk goes through the COM persist interface; true makes the saved path the
        // link's current file.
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
