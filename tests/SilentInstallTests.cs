using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class SilentInstallTests
{
    static string Home = Path.Combine(Path.GetTempPath(), "everyday-silent-" + Guid.NewGuid().ToString("n"));

    static void RunSetup(string dir, string args)
    {
        var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Everyday-Setup.exe") + "\" " + args)
        {
            UseShellExecute = false,
            WorkingDirectory = Home
        };
        psi.EnvironmentVariables["HOME"] = Home;
        // A setup copy outside the build output finds the stand-in libshell32.so there.
        psi.EnvironmentVariables["LD_LIBRARY_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
        psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
        using (Process p = Process.Start(psi))
        {
            Assert.True(p.WaitForExit(60000));
            Assert.Equal(0, p.ExitCode);
        }
    }

    /// <summary>The values of a key of the child's registry, which Mono keeps as XML under its HOME.</summary>
    static string RegFile(string key)
    {
        return Path.Combine(Home, ".mono", "registry", "CurrentUser", key.Replace('\\', '/').ToLowerInvariant(), "values.xml");
    }

    static string RegValue(string key, string name)
    {
        return XDocument.Load(RegFile(key)).Root.Elements("value").Single(v => (string)v.Attribute("name") == name).Value;
    }

    [Fact]
    public void SilentInstallGoesToDefaultFolderOnceAVersion()
    {
        Directory.CreateDirectory(Home);
        RunSetup(AppDomain.CurrentDomain.BaseDirectory, "/S");

        string target = Path.Combine(Home, ".local", "share", "Programs", "Everyday");
        Assert.True(File.Exists(Path.Combine(target, "Everyday.exe")));
        Assert.True(File.Exists(Path.Combine(target, "Everyday-Setup.exe")));
        Assert.Equal("1.2.0", RegValue(Program.UninstallKey, "DisplayVersion"));
        Assert.Equal(target, RegValue(Program.UninstallKey, "InstallLocation"));
        Assert.Contains("Target=" + Path.Combine(target, "Everyday.exe"), File.ReadAllLines(Path.Combine(Home, "Programs", "朝夕", "朝夕.lnk")));
        Assert.Contains("Target=" + Path.Combine(target, "Everyday-Setup.exe"), File.ReadAllLines(Path.Combine(Home, "Programs", "朝夕", "卸载 朝夕.lnk")));

        // The same version again only launches (here: nothing), so the folder is not rewritten.
        string marker = Path.Combine(target, "marker.txt");
        File.WriteAllText(marker, "");
        RunSetup(AppDomain.CurrentDomain.BaseDirectory, "/S");
        Assert.True(File.Exists(marker));

        // Over an older version, the setup's own copy in the install folder upgrades and keeps
        // itself.
        string values = RegFile(Program.UninstallKey);
        File.WriteAllText(values, File.ReadAllText(values).Replace(">1.2.0<", ">1.1.0<"));
        RunSetup(target, "/S");
        Assert.Equal("1.2.0", RegValue(Program.UninstallKey, "DisplayVersion"));
        Assert.True(File.Exists(Path.Combine(target, "Everyday-Setup.exe")));
    }
}
