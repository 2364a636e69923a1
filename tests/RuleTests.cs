/*
 * Checks the version rules, how the installed version is found, and the single-instance guard for
 * setup. Parallel runs are switched off for the whole assembly because several tests write the
 * same current-user registry keys and the same install folders.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    [Fact]
    public void NormalizeVerKeepsThreeNumericParts()
    {
        // Leading space, "v" and everything from "-" on are dropped, then missing parts are padded
        // with 0, so "2" gives 2.0.0 and null gives 0.0.0.
        Assert.Equal("1.2.0", Program.NormalizeVer(" v1.2.0-beta+5"));
        Assert.Equal("2.0.0", Program.NormalizeVer("2"));
        Assert.Equal("1.3.0", Program.NormalizeVer("1.3"));
        Assert.Equal("0.0.0", Program.NormalizeVer(null));
    }

    [Fact]
    public void ComparePackageToInstalledOrdersVersions()
    {
        // The package here is 1.2.0. So 1.1.9 is older, null counts as no install, v1.2 normalizes
        // to equal, and 1.10.0 is newer because parts compare as numbers, 10 > 2.
        Assert.True(Program.ComparePackageToInstalled("1.1.9") > 0);
        Assert.True(Program.ComparePackageToInstalled(null) > 0);
        Assert.Equal(0, Program.ComparePackageToInstalled("v1.2"));
        Assert.True(Program.ComparePackageToInstalled("1.10.0") < 0);
        // A non-numeric part falls back to an ordinal string compare.
        Assert.True(Program.ComparePackageToInstalled("1.x.0") < 0);
    }

    [Fact]
    public void GetInstalledVersionPrefersRegistryOverExe()
    {
        // A fresh folder holds the extracted payload, so GetInstalledVersion has an exe to read
        // once the registry value is gone.
        string dir = Path.Combine(Path.GetTempPath(), "everyday-ver-" + Guid.NewGuid().ToString("n"));
        using (Stream s = typeof(Program).Assembly.GetManifestResourceStream("payload.zip"))
        using (ZipArchive zip = new ZipArchive(s))
            zip.ExtractToDirectory(dir);
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Program.UninstallKey))
                key.SetValue("DisplayVersion", "v1.0.5");
            Assert.Equal("1.0.5", Program.GetInstalledVersion(dir));

            // With the key deleted, the version comes from the extracted exe, which reports 1.2.0.
            Registry.CurrentUser.DeleteSubKeyTree(Program.UninstallKey, false);
            Assert.Equal("1.2.0", Program.GetInstalledVersion(dir));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void SecondSetupInSameProcessIsRefused()
    {
        // The second acquire in the same process must fail. Release runs in finally so later tests
        // can acquire again.
        Assert.True(SetupSingleInstance.TryAcquire());
        try
        {
            Assert.False(SetupSingleInstance.TryAcquire());
        }
        finally
        {
            SetupSingleInstance.Release();
        }
    }
}
