// Stand-in for the Windows shell link COM object, compiled in place of src/ShellLinkCom.cs off
// Windows, where there is no COM. Save writes the link's fields as text lines at the .lnk path.
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

internal class ShellLinkCom : IShellLinkW, IPersistFile
{
    private string path = "", workingDirectory = "", description = "", arguments = "", iconLocation = "";

    public void SetPath(string pszFile) { path = pszFile; }
    public void SetWorkingDirectory(string pszDir) { workingDirectory = pszDir; }
    public void SetDescription(string pszName) { description = pszName; }
    public void SetArguments(string pszArgs) { arguments = pszArgs; }
    public void SetIconLocation(string pszIconPath, int iIcon) { iconLocation = pszIconPath + "," + iIcon; }

    public void Save(string pszFileName, bool fRemember)
    {
        File.WriteAllLines(pszFileName, new[]
        {
            "Target=" + path,
            "Arguments=" + arguments,
            "WorkingDirectory=" + workingDirectory,
            "Description=" + description,
            "IconLocation=" + iconLocation,
        });
    }

    public void _VtblGap1_4() { }
    public void _VtblGap2_1() { }
    public void _VtblGap3_1() { }
    public void _VtblGap4_5() { }
    public void _VtblGap5_2() { }
    public void GetClassID(out Guid pClassID) { pClassID = Guid.Empty; }
    public int IsDirty() { return 0; }
    public void Load(string pszFileName, int dwMode) { throw new NotSupportedException(); }
    public void SaveCompleted(string pszFileName) { }
    public void GetCurFile(out string ppszFileName) { ppszFileName = null; }
}
