internal static class Native
{
    /// <summary>
    /// Shell notification used to tell Explorer about changed items such as shortcuts or icons.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static extern void SHChangeNotify(uint wEventId, uint uFlags, System.IntPtr dwItem1, System.IntPtr dwItem2);

    /// <summary>
    /// Marks the process as DPI-aware so Windows does not bitmap-scale the window.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    public static extern bool SetProcessDPIAware();
}
