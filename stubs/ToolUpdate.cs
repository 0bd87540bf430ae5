// Stand-in for ToolUpdate.exe, which the update server hands out as Tools/ToolUpdate.txt and which
// Function.CheckToolUpdate starts before it exits: once pelroNix has exited, it puts the downloaded
// Temp\pelroNix.exe and Temp\ToolMD5.txt in place in the install folder and starts pelroNix again.
using System.Diagnostics;
using System.IO;
using System.Threading;

class ToolUpdate
{
    static void Main()
    {
        // pelroNix, the parent process, holds its instance port until it has exited
        string stat = File.ReadAllText("/proc/self/stat");
        string parent = "/proc/" + stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1];
        while (parent != "/proc/1" && Directory.Exists(parent))
        {
            Thread.Sleep(200);
        }
        File.Copy(Path.Combine("Temp", "pelroNix.exe"), "pelroNix.exe", true);
        File.Copy(Path.Combine("Temp", "ToolMD5.txt"), "ToolMD5.txt", true);
        Process.Start(Path.GetFullPath("pelroNix.exe"));
    }
}
