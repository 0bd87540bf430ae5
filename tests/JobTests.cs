/*
 * Integration tests that drive Function and the forms against a local update server. Publish
 * builds a release with release.py, and Install lays out a fresh install folder and resets
 * Function's static state. Each test then constructs Function or a form and checks Temp, the
 * install folder and the static lists. Function keeps its state in static fields, and the tests
 * change the working directory and thread culture, so the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using _pelroNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs against the stand-in update server that `bash stubs/serve` starts on 127.0.0.1:8765.
public class JobTests
{
    /// <summary>
    /// Walks up from the test binary folder to the folder that holds pelroNix.csproj, where stubs/
    /// lives.
    /// </summary>
    static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    static readonly string Work = Path.Combine(Path.GetTempPath(), "pelroNix-tests");

    static string FindRoot(string dir)
    {
        // TrimEnd('/') is needed because GetDirectoryName of a path ending in a slash returns that
        // same directory, so the recursion would never climb.
        return File.Exists(Path.Combine(dir, "pelroNix.csproj")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }

    /// Publishes release `name` of the given files with stubs/release.py and returns its HostPath.
    static string Publish(string name, string version, Dictionary<string, string> files)
    {
        // Release sources go under Work/<name>-release, keyed by relative path such as data/b.bin,
        // with subfolders created first.
        string app = Path.Combine(Work, name + "-release");
        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(app, file.Key)));
            File.WriteAllText(Path.Combine(app, file.Key), file.Value);
        }
        string host = "http://127.0.0.1:8765/" + name;
        string exe = Path.Combine(Root, "stubs", "out", "ServedProgram.exe");
        // release.py gets the www output folder, the version, the host URL, the start file name,
        // the source folder and the served executable twice. A nonzero exit fails the test before
        // any Function code runs.
        var release = Process.Start(new ProcessStartInfo("python3", string.Join(" ", Path.Combine(Root, "stubs", "release.py"),
            Path.Combine(Root, "stubs", "out", "www", name), version, host, "ServedProgram.exe", app, exe, exe)) { UseShellExecute = false });
        release.WaitForExit();
        Assert.Equal(0, release.ExitCode);
        return host;
    }

    /// Lays a new install folder with its ini.conf, makes it the working directory and clears Function's state.
    static string Install(string name, string version, string host, string startFileName = "ServedProgram.exe")
    {
        string dir = Path.Combine(Work, name);
        // A folder left by an earlier run is deleted so that old Temp files cannot make files look
        // already downloaded.
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
        Directory.CreateDirectory(Path.Combine(dir, "Temp"));
        // The uptodate and newer tests differ only in whether this version equals the published
        // one.
        File.WriteAllText(Path.Combine(dir, "ini.conf"), "{\"Version\":\"" + version + "\",\"HostPath\":\"" + host + "\",\"StartFileName\":\"" + startFileName + "\"}");
        // The assertions expect ini.conf and Temp to be found relative to the working directory,
        // so it must be set before Function is constructed.
        Environment.CurrentDirectory = dir;
        // Function keeps its flags, lists and threads in static fields, so without this reset a
        // test would see the previous test's results.
        Function.IfExited = Function.InternetError = Function.DownLoadOK = false;
        Function.newFiles.Clear();
        Function.SuccessDownLoadFiles.Clear();
        Function.ThreadPool.Clear();
        return dir;
    }

    /// A ToolMD5.txt that matches the release's Tools/ini.txt, so that CheckToolUpdate keeps the updater.
    static void KeepUpdater(string dir, string name)
    {
        File.Copy(Path.Combine(Root, "stubs", "out", "www", name, "Tools", "ini.txt"), Path.Combine(dir, "ToolMD5.txt"));
    }

    static string Md5(string text)
    {
        using (var md5 = System.Security.Cryptography.MD5.Create())
        {
            // Lowercase hex MD5 of the UTF-8 text. The tests use it to name files in Temp: a
            // finished file is Md5(text), and a partial one is Md5(text)+".temp".
            return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }

    [Fact]
    public void SecondCopyAsksTheFirstToShowItsWindow()
    {
        // This process plays both copies: it opens the listening socket and then connects to it as
        // a client.
        Assert.True(Function.InitSocket());
        Assert.True(Function.InitSocketCilent());
        Function.CilentSendMsg("Operate_1");
        // Polls up to 50 times 100 ms, about 5 s, for the socket thread to add the command.
        for (int i = 0; i < 50 && MainForm.OperateList.Count == 0; i++)
        {
            Thread.Sleep(100);
        }
        // "Operate_1" must arrive as exactly one OperationCommand with Index 1, the value
        // OperateTimer_Tick acts on.
        Assert.Equal(1, Assert.Single(MainForm.OperateList).Index);
        // Cleared because OperateList is static and shared with later tests.
        MainForm.OperateList.Clear();
    }

    [Fact]
    public void UpToDateInstallStartsTheProgramWithoutDownloading()
    {
        // The release and the install both have version 2.0.0, so nothing should be queued for
        // download.
        string host = Publish("uptodate", "2.0.0", new Dictionary<string, string> { { "a.txt", "a" } });
        string dir = Install("uptodate", "2.0.0", host);
        KeepUpdater(dir, "uptodate");
        // The served executable is placed in the install folder so that Function has a program to
        // start.
        File.Copy(Path.Combine(Root, "stubs", "out", "ServedProgram.exe"), Path.Combine(dir, "ServedProgram.exe"));
        new Function();
        Assert.True(Function.IfExited);
        Assert.False(Function.InternetError);
        Assert.False(File.Exists(Path.Combine(dir, "ToolUpdate.exe")));
        Assert.False(File.Exists(Path.Combine(dir, "Temp", "ini.conf")));
        Assert.Empty(Function.newFiles);
        // Waits up to 100 times 100 ms for started.log to appear in the install folder, which
        // shows the program really ran.
        for (int i = 0; i < 100 && !File.Exists(Path.Combine(dir, "started.log")); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(Path.Combine(dir, "started.log")));
    }

    [Fact]
    public void NewerReleaseListsTheFilesNotYetInTemp()
    {
        string host = Publish("newer", "2.0.0", new Dictionary<string, string> { { "a.txt", "new a" }, { "data/b.bin", "new b" }, { "data/c.bin", "new c" } });
        string dir = Install("newer", "1.0.0", host);
        KeepUpdater(dir, "newer");
        // Temp already holds a file named by the MD5 of b's content, so b.bin counts as downloaded
        // and only a.txt and c.bin are listed.
        File.WriteAllText(Path.Combine(dir, "Temp", Md5("new b")), "new b");
        new Function();
        Assert.Equal(new[] { "a.txt", "c.bin" }, Function.newFiles.Select(f => f.Name).OrderBy(n => n));
        // Path keeps the release's relative folder, with a leading backslash and backslash
        // separators.
        Assert.Equal("\\data\\c.bin", Function.newFiles.Single(f => f.Name == "c.bin").Path);
    }

    [Fact]
    public void StartUpdateDownloadsEveryNewFileAndResumesAPartOne()
    {
        // The numbers 0 to 19999, one per line, make 108890 characters.
        string big = string.Concat(Enumerable.Range(0, 20000).Select(i => i + "\n"));
        string host = Publish("download", "2.0.0", new Dictionary<string, string> { { "big.txt", big }, { "data/small.txt", "small" } });
        string dir = Install("download", "1.0.0", host);
        KeepUpdater(dir, "download");
        // The first 54445 characters are left in a .temp file, so the download must resume it and
        // end with the whole text.
        File.WriteAllText(Path.Combine(dir, "Temp", Md5(big) + ".temp"), big.Substring(0, big.Length / 2));
        new Function();
        Assert.Equal(2, Function.newFiles.Count);
        // A failed file then returns without a message box, and the checks below fail.
        Function.Error = true;
        Function.StartUpdate();
        // StartUpdate leaves its download threads in ThreadPool, and each gets up to 30 s to
        // finish.
        Assert.All(Function.ThreadPool, t => Assert.True(t.Join(30000)));
        Function.Error = false;
        // A finished download loses its .temp suffix and is named by the content MD5 alone.
        Assert.Equal(big, File.ReadAllText(Path.Combine(dir, "Temp", Md5(big))));
        Assert.Equal(Md5("small"), Function.GetMD5HashFromFile(Path.Combine(dir, "Temp", Md5("small"))));
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Temp"), "*.temp"));
        Assert.Equal(2, Function.SuccessDownLoadFiles.Count);
        // Download returns false for a URL the server does not have.
        Assert.False(Function.Download(Path.Combine(dir, "Temp", "missing.temp"), host + "/Files/missing.txt"));
    }

    [Fact]
    public void DownloadWindowShowsTheBytesInTempUnderAChineseCulture()
    {
        // No release is published here: newFiles is filled by hand, and only how the window reads
        // Temp is tested.
        string dir = Install("window", "1.0.0", "http://127.0.0.1:8765/window");
        // done.bin has a finished file in Temp and counts its full 1 MiB, even though that file is
        // empty. part.bin has 1 MiB of its 3 MiB in part.temp. That gives 2 of 4 MiB, shown as
        // 2.00M/4.00M and 50.00%.
        Function.newFiles.Add(new FileMd5 { Name = "done.bin", Md5 = "done", Length = 1048576 });
        Function.newFiles.Add(new FileMd5 { Name = "part.bin", Md5 = "part", Length = 3145728 });
        File.WriteAllText(Path.Combine(dir, "Temp", "done"), "");
        File.WriteAllBytes(Path.Combine(dir, "Temp", "part.temp"), new byte[1048576]);
        CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
        try
        {
            // A MainForm is created first so the tray text that the download window updates can be
            // read back.
            using (MainForm main = new MainForm())
            using (DownLoading window = new DownLoading())
            {
                Assert.Equal("2.00M/4.00M", window.Controls["DownLoadProgressText"].Text);
                // TrayIcon is private, so it is read by reflection.
                var tray = (NotifyIcon)typeof(MainForm).GetField("TrayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                Assert.Equal("已下载50.00%", tray.Text);
                // A .temp with all its bytes is not checked yet, so the download is not finished.
                File.WriteAllBytes(Path.Combine(dir, "Temp", "part.temp"), new byte[3145728]);
                new DownLoading().Dispose();
                Assert.False(Function.DownLoadOK);
            }
        }
        finally
        {
            // Runs even when an assertion fails, so later tests are not left under zh-CN.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
        }
    }

    [Fact]
    public void FinishWindowReplacesTheFilesInsideTheInstallFolderOnly()
    {
        string dir = Install("finish", "1.0.0", "http://127.0.0.1:8765/finish", "NotRunning.exe");
        Function.InitStart();
        Function.LastInfo = new JsonClass { Files = new List<FileMd5>() };
        // The third path climbs out of the install folder; the window must place the first two and
        // leave it out.
        foreach (string path in new[] { "\\a.txt", "\\data\\b.bin", "\\..\\outside.txt" })
        {
            Function.LastInfo.Files.Add(new FileMd5 { Name = path.Substring(path.LastIndexOf('\\') + 1), Md5 = Md5(path), Path = path });
            // Each Temp file is named by the MD5 of its path and holds the path, so the copied
            // contents show which entry landed where.
            File.WriteAllText(Path.Combine(dir, "Temp", Md5(path)), path);
        }
        // A Temp ini.conf with the new version is expected to replace the install's ini.conf
        // unchanged.
        File.WriteAllText(Path.Combine(dir, "Temp", "ini.conf"), "{\"Version\":\"2.0.0\"}");
        // Constructing DownLoadingSuccess alone performs the replacement; the window is disposed
        // without being shown.
        using (DownLoadingSuccess window = new DownLoadingSuccess())
        {
            Assert.Equal("更新成功!", window.Controls["UpdatingHint1"].Text);
        }
        Assert.Equal("\\a.txt", File.ReadAllText(Path.Combine(dir, "a.txt")));
        Assert.Equal("\\data\\b.bin", File.ReadAllText(Path.Combine(dir, "data", "b.bin")));
        // Work is the parent of the install folder, where \..\outside.txt would have landed.
        Assert.False(File.Exists(Path.Combine(Work, "outside.txt")));
        Assert.Equal("{\"Version\":\"2.0.0\"}", File.ReadAllText(Path.Combine(dir, "ini.conf")));
    }
}
