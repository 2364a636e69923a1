/*
 * Keeps one installer at a time through a named mutex in the Global namespace. Main calls
 * TryAcquire first, NotifyAlreadyRunning when it returns false, and Release on exit.
 */
using System.Threading;
using System.Windows.Forms;

/// <summary>确保安装器同一时间只运行一个实例。</summary>
internal static class SetupSingleInstance
{
    private const string MutexName = @"Global\GalveLia.Everyday.Setup.v1";
    private static Mutex mutex;

    public static bool TryAcquire()
    {
        try
        {
            bool created;
            // The mutex is owned only if this call created it, and an exception also counts as not
            // acquired.
            mutex = new Mutex(true, MutexName, out created);
            return created;
        }
        catch
        {
            return false;
        }
    }

    public static void Release()
    {
        try
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
                mutex = null;
            }
        }
        catch { }
    }

    public static void NotifyAlreadyRunning(bool silent)
    {
        if (silent) return;
        MessageBox.Show(
            "安装程序已在运行，请等待当前安装完成后再试。",
            "朝夕 EVERYDAY 安装",
            MessageBoxButtons.OK,
            MessageBoxIcon.Information);
    }
}
