using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class SilentInstallTests
{
    static string Home = Path.Combine(Path.GetTempPath(), "everyday-silent-" + Guid.NewGuid().ToString("n"));

    static void RunSetup(string args)
    {
        var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Everyday-Setup.exe") + "\" " + args)
        {
            UseShellExecute = false,
            WorkingDirectory = Home
        };
        psi.EnvironmentVariables["HOME"] = Home;
        psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
        using (Process p = Process.Start(psi))
        {
            Assert.True(p.WaitForExit(60000));
            Assert.Equal(0, p.ExitCode);
        }
    }

    /// <summary>A value of the child's registry, which Mono keeps as XML under its HOME.</summary>
    static string RegValue(string key, string name)
    {
        string file = Path.Combine(Home, ".mono", "registry", "CurrentUser", key.Replace('\\', '/').ToLowerInvariant(), "values.xml");
        return XDocument.Load(file).Root.Elements("value").Single(v => (string)v.Attribute("name") == name).Value;
    }

    [Fact]
    public void SilentInstallGoesToDefaultFolderOnceAVersion()
    {
        Directory.CreateDirectory(Home);
        RunSetup("/S");

        string target = Path.Combine(Home, ".local", "share", "Programs", "Everyday");
        Assert.True(File.Exists(Path.Combine(target, "Everyday.exe")));
        Assert.True(File.Exists(Path.Combine(target, "Everyday-Setup.exe")));
        Assert.Equal("1.2.0", RegValue(Program.UninstallKey, "DisplayVersion"));
        Assert.Equal(target, RegValue(Program.UninstallKey, "InstallLocation"));
        Assert.Contains("Target=" + Path.Combine(target, "Everyday.exe"), File.ReadAllLines(Path.Combine(Home, "Programs", "朝夕", "朝夕.lnk")));

        // The same version again only launches (here: nothing), so the folder is not rewritten.
        string marker = Path.Combine(target, "marker.txt");
        File.WriteAllText(marker, "");
        RunSetup("/S");
        Assert.True(File.Exists(marker));
    }
}
