// Stand-in for Everyday.exe, the app that the setup installs: an empty window titled 朝夕.
using System.Windows.Forms;

static class Program
{
    static void Main()
    {
        Application.Run(new Form { Text = "朝夕" });
    }
}
