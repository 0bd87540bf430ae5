/*
 * Holds the updater's whole state and flow as static members that the forms and worker threads
 * share. InitStart loads the local ini.conf into CurrentInfo. CheckToolUpdate compares a remote
 * hash of the tool, and if it differs it fetches a replacement and ToolUpdate.exe, starts that and
 * exits. InitData fetches the remote version and file list into LastInfo, backs up the current
 * files into Temp under their MD5 names, and lists in newFiles the hashes not yet staged.
 * StartUpdate downloads newFiles on up to MaxThreadCount threads, checking each by MD5, and
 * OverrideFile later copies the staged files into place. TryStart launches the target program once
 * and exits, or shows ErrorPage if the launch fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Reflection;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace _pelroNix
{
    public class Function:Control
    {
        /// <summary>
        /// CurrentInfo is the installed config and LastInfo the remote one. They stay null until
        /// InitStart and InitData fill them, and most methods below dereference them.
        /// </summary>
        public static JsonClass CurrentInfo = null;
        public static JsonClass LastInfo = null;
        /// <summary>
        /// Set on download or hash failures. Once it is true InitData does nothing, and ErrorPage
        /// receives its value.
        /// </summary>
        public static bool InternetError = false;
        /// <summary>
        /// Guards TryStart so the launch and exit happen at most once, even when several failure
        /// paths call it.
        /// </summary>
        public static bool IfExited = false;
        /// <summary>
        /// newFiles holds remote entries whose hash is not yet in Temp, and SuccessDownLoadFiles
        /// collects each finished entry. NeedDownLoadFiles is the queue that workers take from
        /// under its own lock.
        /// </summary>
        public static List<FileMd5> newFiles = new List<FileMd5>();
        public static List<FileMd5> SuccessDownLoadFiles = new List<FileMd5>();
        static List<FileMd5> NeedDownLoadFiles = new List<FileMd5>();
        public static FileMd5 CurrentDownLoadFile = null;
        /// <summary>
        /// Caps the threads StartUpdate starts. Each thread keeps taking from the queue, so every
        /// file is handled even when there are more files than threads.
        /// </summary>
        public static int MaxThreadCount = 5;
        public static List<Thread> ThreadPool = new List<Thread>();
        /// <summary>
        /// Set by the first worker that fails, so only one message box and one TryStart happen.
        /// </summary>
        public static bool Error = false;
        public static bool DownLoadOK = false;
        public static bool OverrideComplete = false;
        /// <summary>
        /// Counts the files OverrideFile copies; skipped entries are not counted.
        /// </summary>
        public static int CompleteCount = 0;
        /// <summary>
        /// InitStart always runs. With OnlyStartInit true the network steps are skipped and only
        /// the local config is loaded. CheckToolUpdate and InitData both read CurrentInfo.HostPath,
        /// so they must come after InitStart.
        /// </summary>
        public Function(bool OnlyStartInit = false)
        {
            InitDll();
            InitStart();
            if(!OnlyStartInit)
            {
                CheckToolUpdate();
                InitData();
            }
            
        }

        /// <summary>
        /// Each instance adds another AssemblyResolve handler; the runtime uses the first handler
        /// that returns a non-null assembly.
        /// </summary>
        private void InitDll()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string dllName = new AssemblyName(args.Name).Name + ".dll";
                string resourceKey = Array.Find(this.GetType().Assembly.GetManifestResourceNames(), element => element.EndsWith(dllName));
                if (resourceKey == null) return null;
                using (Stream dllStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceKey))
                {
                    byte[] dllBytes = new byte[dllStream.Length];
                    dllStream.Read(dllBytes, 0, dllBytes.Length);
                    return Assembly.Load(dllBytes);
                }
            };
        }
        /// <summary>
        /// Replaces CurrentInfo on every call. Without ini.conf the version is 0.0.0, so any
        /// different remote version triggers a full update, and StartFileName stays null.
        /// </summary>
        public static void InitStart()
        {
            CurrentInfo = new JsonClass();
            if (File.Exists(Environment.CurrentDirectory + "\\ini.conf"))
            {
                // Read in the system default code page and mapped by LitJson onto JsonClass.
                CurrentInfo = LitJson.JsonMapper.ToObject<JsonClass>(File.ReadAllText("ini.conf", System.Text.Encoding.Default));
            }
            else
            {
                CurrentInfo.Version = "0.0.0";
                CurrentInfo.HostPath = "http://downloads.example/download/version/editorupdate";
            }
        }
        /// <summary>
        /// Runs before InitData. Any failed download sets InternetError and calls TryStart, which
        /// launches the installed program unchanged.
        /// </summary>
        public static void CheckToolUpdate()
        {
            //创建缓存目录
            if (!Directory.Exists(Environment.CurrentDirectory + "\\Temp"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "\\Temp");
            }
            // The old copy is deleted first because Download appends to an existing file instead
            // of overwriting it.
            if (File.Exists(Environment.CurrentDirectory + "\\Temp\\ToolMD5.txt"))
            {
                File.Delete(Environment.CurrentDirectory + "\\Temp\\ToolMD5.txt");
            }
            if (!Download(Environment.CurrentDirectory + "\\Temp\\ToolMD5.txt", CurrentInfo.HostPath + "/Tools/ini.txt"))
            {
                InternetError = true;
                TryStart();
                return;
            }
            else
            {
                string newToolMd5 = File.ReadAllText(Environment.CurrentDirectory + "\\Temp\\ToolMD5.txt", System.Text.Encoding.Default);
                string currentToolMd5 = "";
                if (File.Exists(Environment.CurrentDirectory + "\\ToolMD5.txt"))
                {
                    currentToolMd5 = File.ReadAllText(Environment.CurrentDirectory + "\\ToolMD5.txt", System.Text.Encoding.Default);
                }
                // The remote text is the expected MD5 of the tool. Any difference from the stored
                // ToolMD5.txt means the tool is replaced.
                if (newToolMd5 != currentToolMd5)
                {
                    if (File.Exists(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe"))
                    {
                        File.Delete(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe");
                    }
                    if (File.Exists(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe.temp"))
                    {
                        File.Delete(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe.temp");
                    }
                    if (!Download(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe.temp", CurrentInfo.HostPath + "/Tools/pelroNix.txt"))
                    {
                        InternetError = true;
                        TryStart();
                        return;
                    }
                    else
                    {
                        // A downloaded tool gets its final name only when its MD5 equals the
                        // published hash. On a mismatch it is deleted and the installed program
                        // starts.
                        if (GetMD5HashFromFile(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe.temp") == newToolMd5)
                        {
                            File.Move(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe.temp", Environment.CurrentDirectory + "\\Temp\\pelroNix.exe");
                        }
                        else
                        {
                            File.Delete(Environment.CurrentDirectory + "\\Temp\\pelroNix.exe.temp");
                            InternetError = true;
                            TryStart();
                            return;
                        }
                    }
                    if (File.Exists(Environment.CurrentDirectory + "\\ToolUpdate.exe"))
                    {
                        File.Delete(Environment.CurrentDirectory + "\\ToolUpdate.exe");
                    }
                    if (!Download(Environment.CurrentDirectory + "\\ToolUpdate.exe", CurrentInfo.HostPath + "/Tools/ToolUpdate.txt"))
                    {
                        InternetError = true;
                        TryStart();
                        return;
                    }
                    // Hands off to ToolUpdate.exe and ends this process at once. Nothing after
                    // Exit runs, and ToolMD5.txt is not rewritten here.
                    Process.Start(Environment.CurrentDirectory + "\\ToolUpdate.exe");
                    InternetError = true;
                    Environment.Exit(0);
                    return;
                }
            }
            
        }
        
        //初始化数据
        public static void InitData()
        {
            // Skipped when CheckToolUpdate already failed and called TryStart.
            if (InternetError)
            {
                return;
            }
            //创建缓存目录
            if (!Directory.Exists("Temp"))
            {
                Directory.CreateDirectory("Temp");
            }
            //释放缓存
            if (File.Exists("Temp\\ini.conf"))
            {
                File.Delete("Temp\\ini.conf");
            }
            if (File.Exists("Temp\\Version.conf"))
            {
                File.Delete("Temp\\Version.conf");
            }

            // Version.txt is fetched first as a quick check. Its whole text is compared with
            // CurrentInfo.Version, so a trailing newline makes them differ, and a match starts the
            // installed program without fetching the full list.
            if (!Download("Temp\\Version.conf", CurrentInfo.HostPath + "/Version.txt"))
            {
                InternetError = true;
                TryStart();
                return;
            }
            else
            {
                LastInfo = new JsonClass();
                LastInfo.Version = File.ReadAllText("Temp\\Version.conf", System.Text.Encoding.Default);
                if (LastInfo.Version == CurrentInfo.Version)
                {
                    TryStart();
                    return;
                }
                else
                {
                    if (!Download("Temp\\ini.conf", CurrentInfo.HostPath + "/ini.txt"))
                    {
                        InternetError = true;
                        TryStart();
                        return;
                    }
                }
            }
            // The full remote config replaces the version-only LastInfo. Its Version is compared
            // again because Version.txt and ini.txt are separate files.
            LastInfo = LitJson.JsonMapper.ToObject<JsonClass>(File.ReadAllText("Temp\\ini.conf", System.Text.Encoding.Default));
            if (LastInfo.Version == CurrentInfo.Version)
            {
                TryStart();
                return;
            }
            // A local config without a Files list counts as having nothing to back up.
            if (CurrentInfo.Files == null)
            {
                CurrentInfo.Files = new List<FileMd5>();
            }
            //备份当前文件夹
            foreach (FileMd5 fi in CurrentInfo.Files)
            {
                // Each current file is copied into Temp under its MD5, so unchanged content needs
                // no download, because the next loop queues only hashes with no file in Temp. Copy
                // failures, such as a listed file being missing, are ignored, and that hash gets
                // downloaded instead.
                if (!File.Exists(Environment.CurrentDirectory + "\\Temp\\" + fi.Md5))
                {
                    try
                    {
                        File.Copy(Environment.CurrentDirectory + fi.Path, Environment.CurrentDirectory + "\\Temp\\" + fi.Md5, true);
                    }
                    catch
                    { }
                }
            }

            Dictionary<string, FileMd5> newFilesByMd5 = new Dictionary<string, FileMd5>();
            foreach (FileMd5 fi in LastInfo.Files)
            {
                // Entries whose Md5 would resolve outside Temp, for example one containing ..\,
                // are skipped and never downloaded.
                if (!IsInsideFolder(Environment.CurrentDirectory + "\\Temp\\" + fi.Md5, Environment.CurrentDirectory + "\\Temp"))
                {
                    continue;
                }
                // Duplicate hashes are queued once. OverrideFile copies that one staged file to
                // every path that lists it.
                if (!File.Exists(Environment.CurrentDirectory + "\\Temp\\" + fi.Md5) && !newFilesByMd5.ContainsKey(fi.Md5))
                {
                    newFilesByMd5.Add(fi.Md5, fi);
                    newFiles.Add(fi);
                }
            }
         }

        /// <summary>
        /// 开始程序
        /// </summary>
        public static void TryStart()
        {
            // Runs its body only once. Later calls from other threads or failure paths return at
            // once.
            if (!IfExited)
            {
                IfExited = true;
                if (Splash != null)
                {
                    // The splash runs on its own thread, so CloseSplash closes it through Invoke.
                    CloseSplash();
                }
                // If the launch fails, ErrorPage runs its own message loop on this thread, and the
                // Application.Exit below is not reached from that branch.
                if (!StartProgress())
                {
                    StartErrorPage();
                    return;
                }
                Application.Exit();
            }
        }

        /// <summary>
        /// Returns false when StartFileName is null or empty, as it is when no ini.conf existed, or
        /// when Process.Start throws.
        /// </summary>
        public static bool StartProgress()
        {
            try
            {
                if (!String.IsNullOrEmpty(CurrentInfo.StartFileName))
                {
                    Process.Start(Environment.CurrentDirectory + "\\" + CurrentInfo.StartFileName);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// 程序是否在运行
        /// </summary>
        public static bool ApplicationIsRuning
        {
            get
            {
                // The process name is the file name up to its first dot, so Editor.exe gives
                // Editor. A name with no dot, or one that starts with a dot, is used whole.
                string name = CurrentInfo.StartFileName;
                if (name == null) return false;
                int index = name.IndexOf(".");
                if (index > 0)
                {
                    name = name.Substring(0, index);
                }
                foreach (Process p in Process.GetProcessesByName(name))
                {
                    // Only a process running from this exact path counts, so a same-named program
                    // elsewhere is ignored. The string comparison is case-sensitive.
                    if (p.MainModule.FileName == Environment.CurrentDirectory + "\\" +  CurrentInfo.StartFileName)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        //多线程
        ///开启多线程
        public static void StartUpdate()
        {
            //如果没有需要下载的文件,直接设为成功
            if (newFiles.Count == 0)
            {
                // With nothing to download, success is reported straight away.
                DownloadSuccess();
                return;
            }
            //开启下载线程
            foreach (FileMd5 fd in newFiles)
            {
                NeedDownLoadFiles.Add(fd);
            }
            // Starts min(queue size, MaxThreadCount) threads, giving each the current head of the
            // queue and then removing it. For example, 12 files give 5 threads and leave 7 queued
            // for them to take.
            lock (NeedDownLoadFiles)
            {
                for (int i = 0, count = Math.Min(NeedDownLoadFiles.Count, MaxThreadCount); i < count; i++)
                {
                    Thread t = new Thread(DownloadNewFile);
                    ThreadPool.Add(t);
                    t.Start(NeedDownLoadFiles[0]);
                    NeedDownLoadFiles.Remove(NeedDownLoadFiles[0]);
                }
            }
        }
        /// <summary>
        /// Thread entry point: the parameterized start passes an object, which is cast back to
        /// FileMd5 here.
        /// </summary>
        static void DownloadNewFile(object file)
        {
            DownloadNewFile((FileMd5)file);
        }
        /// <summary>
        /// 下载单个文件
        /// </summary>
        public static void DownloadNewFile(FileMd5 file)
        {
            // A file already in Temp, such as a backup made by InitData, counts as done without a
            // download.
            if (!File.Exists(Environment.CurrentDirectory + "\\Temp\\" + file.Md5))
            {
                // Up to three attempts. A failed Download leaves its partial .temp file, so the
                // next attempt resumes from that length.
                int downloadTime = 0;
                bool downloaded = false;
                do
                {
                    downloadTime++;
                    if (Download(Environment.CurrentDirectory + "\\Temp\\" + file.Md5 + ".temp", LastInfo.HostPath + "/Files/" + file.Md5 + ".txt"))
                    {
                        string fileMd5 = GetMD5HashFromFile(Environment.CurrentDirectory + "\\Temp\\" + file.Md5 + ".temp");
                        // A hash mismatch is not retried. The .temp file is deleted, and only the
                        // first failing thread shows the message and calls TryStart.
                        if (file.Md5 == fileMd5)
                        {
                            // A downloaded file gets its MD5 name only after its hash matches.
                            File.Move(Environment.CurrentDirectory + "\\Temp\\" + file.Md5 + ".temp", Environment.CurrentDirectory + "\\Temp\\" + file.Md5);
                            downloaded = true;
                        }
                        else
                        {
                            File.Delete(Environment.CurrentDirectory + "\\Temp\\" + file.Md5 + ".temp");
                            if (!Error)
                            {
                                Error = true;
                                MessageBox.Show("资源文件'" + file.Md5 + "'出错");
                                TryStart();
                            }
                            return;
                        }
                        break;
                    }                   
                }
                while (downloadTime < 3);
                if (!downloaded)
                {
                    
                    if (!Error)
                    {
                        Error = true;
                        MessageBox.Show("下载失败");
                        TryStart();
                    }
                    return;
                }
            }
            //告诉下载窗口下载成功并下载下一个文件
            FileMd5 df = null;
            // Under the queue lock the finished file is recorded and the next queued one taken.
            // The thread then recurses into it, so each thread works through the queue until it is
            // empty.
            lock (NeedDownLoadFiles)
            {
                SuccessDownLoadFiles.Add(file);
                if (NeedDownLoadFiles.Count > 0)
                {
                    df = NeedDownLoadFiles[0];
                    NeedDownLoadFiles.Remove(df);
                }
            }
            if (df != null)
            {
                DownloadNewFile(df);
            }
        }
        /// <summary>
        /// Marks the download as done and shows DownLoadingSuccess, reusing DefaultForm and
        /// creating a new form if showing it throws. It then closes DownLoading.DefaultForm and
        /// ignores any failure.
        /// </summary>
        public static void DownloadSuccess()
        {
            DownLoadOK = true;
            if (DownLoadingSuccess.DefaultForm != null)
            {
                try
                {
                    DownLoadingSuccess.DefaultForm.Show();
                }
                catch
                {
                    new DownLoadingSuccess().Show();
                };
            }
            else
            {
                new DownLoadingSuccess().Show();
            };
            try
            {
                DownLoading.DefaultForm.Close();
            }
            catch
            { }
        }
        ///覆盖文件
        public static void OverrideFile()
        {
            // Every entry in LastInfo.Files is copied from its staged hash file, whether that file
            // was downloaded or backed up by InitData.
            foreach (FileMd5 fd in LastInfo.Files)
            {
                string path = Environment.CurrentDirectory + fd.Path;
                // The folder is Path with its last part removed, and Name supplies the file name.
                // Path \bin\a.dll with Name a.dll gives the current directory plus \bin\a.dll, so
                // Path must start with a backslash.
                int count = path.LastIndexOf("\\");
                path = path.Substring(0,count);
                string source = Environment.CurrentDirectory + "\\Temp\\" + fd.Md5;
                string target = path + "\\" + fd.Name;
                // Skips entries whose target would fall outside the current directory or whose
                // source would fall outside Temp.
                if (!IsInsideFolder(target, Environment.CurrentDirectory) || !IsInsideFolder(source, Environment.CurrentDirectory + "\\Temp"))
                {
                    continue;
                }
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                File.Copy(source, target, true);
                CompleteCount++;
            }
            //更新配置文件
            File.Copy(Environment.CurrentDirectory + "\\Temp\\ini.conf", Environment.CurrentDirectory + "\\ini.conf", true);
            // Set only after the new ini.conf is in place. If Temp\ini.conf is missing, the copy
            // throws and this stays false.
            OverrideComplete = true;
        }
        /// <summary>
        /// Normalises both paths with Path.GetFullPath and checks for a case-insensitive prefix.
        /// The added trailing separator stops C:\App\Temp2\x from matching C:\App\Temp. Any path
        /// that GetFullPath rejects gives false.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            try
            {
                string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        ///下载某文件
        public static bool Download(string SavePath, string HttpPath)
        {
            // When SavePath exists, the file is opened for writing at its end and an HTTP Range
            // from its length is requested, so new bytes are appended. Callers delete stale files
            // first when they want a fresh download.
            long startPos = 0;
            FileStream fs;
            //判断保存文件是否已存在
            if (File.Exists(SavePath))
            {
                fs = File.OpenWrite(SavePath);//打开本地文件
                startPos = fs.Length;
                // OpenWrite starts at position 0, so seeking by the length from Current lands at
                // the end.
                fs.Seek(startPos, SeekOrigin.Current);//指针移动到文件末尾
            }
            else
            {
                fs = new FileStream(SavePath, FileMode.Create);
                startPos = 0;
            }
            Stream stream = null;
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(HttpPath);//打开网络文件               
                if (startPos > 0)
                {
                    req.AddRange(startPos);
                }

                stream = req.GetResponse().GetResponseStream();
                // Copies 512-byte chunks until Read returns 0 at the end of the response.
                byte[] buffer = new byte[512];
                int readLength = stream.Read(buffer, 0, buffer.Length);
                while (readLength > 0)
                {
                    fs.Write(buffer, 0, readLength);//写入内容   
                    readLength = stream.Read(buffer, 0, buffer.Length);
                }
                fs.Close();//关闭文件   
                stream.Close();//关闭链接 
                // Any completed response returns true. The content is not checked here; callers
                // compare MD5 hashes where content matters.
                return true;//下载成功
            }
            catch (Exception)
            {
                // Any failure, including an HTTP error status thrown by GetResponse, closes the
                // file and returns false. The bytes already written stay for a later resume.
                fs.Close();
                if (stream != null)
                {
                    stream.Close();
                }
                return false;
            }
        }
        /// 获取文件的MD5, 
        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("GetMD5HashFromFile() fail, error:" + ex.Message);
            }
        }

        #region 服务器端
        /// <summary>
        /// dict and dictThread map a client's remote endpoint text to its socket and its receive
        /// thread, and CilentIpList lists the same keys.
        /// </summary>
        private static Thread threadWatch = null; //负责监听客户端连接请求的线程
        private static Socket socketWatch = null;
        private static Dictionary<string, Socket> dict = new Dictionary<string, Socket>();
        private static Dictionary<string, Thread> dictThread = new Dictionary<string, Thread>();
        private static List<string> CilentIpList = new List<string>();
        /// <summary>
        /// Returns false only when Bind fails, for example when the port is taken. Otherwise it
        /// listens and accepts connections on a background thread.
        /// </summary>
        private static bool SocketStart(string ip, int port)
        {
            socketWatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(ip), port);
            try
            {
                socketWatch.Bind(point);
            }
            catch (SocketException)
            {
                return false;
            }

            socketWatch.Listen(10); //设置监听队列长度为10
            threadWatch = new Thread(WatchConnecting) { IsBackground = true };
            threadWatch.Start();
            return true;
        }
        
        private static void WatchConnecting()
        {
            while (true)
            {
                // Accept blocks until a client connects. The loop never ends, but as a background
                // thread it does not keep the process alive.
                Socket sokConnection = socketWatch.Accept(); //监听并获取客户端连接
                CilentIpList.Add(sokConnection.RemoteEndPoint.ToString());
                dict.Add(sokConnection.RemoteEndPoint.ToString(), sokConnection);
                ShowMsg("客户端连接成功！");
                Thread thr = new Thread(RecMsg);
                thr.IsBackground = true;
                thr.Start(sokConnection);
                dictThread.Add(sokConnection.RemoteEndPoint.ToString(), thr);
            }
        }

        /// <summary>
        /// Each Receive into a 2 MiB buffer is treated as one message. The first byte is a type
        /// tag, and tag 0 means UTF-8 text in the remaining bytes.
        /// </summary>
        private static void RecMsg(object sokConnectionparn)
        {
            Socket sokClient = sokConnectionparn as Socket;
            while (true)
            {
                byte[] arrMsgRecBytes  = new byte[1024 * 1024 * 2];
                int result = -1;
                try
                {
                     result = sokClient.Receive(arrMsgRecBytes);//接收数据
                }
                catch (SocketException ex)
                {
                    ShowMsg("异常：" + ex.Message);
                    dict.Remove(sokClient.RemoteEndPoint.ToString());
                    dictThread.Remove(sokClient.RemoteEndPoint.ToString());
                    CilentIpList.Remove(sokClient.RemoteEndPoint.ToString());
                    sokClient.Close();

                    break;
                }
                catch (Exception ex)
                {
                    ShowMsg("异常：" + ex.Message);
                    dict.Remove(sokClient.RemoteEndPoint.ToString());
                    dictThread.Remove(sokClient.RemoteEndPoint.ToString());
                    CilentIpList.Remove(sokClient.RemoteEndPoint.ToString());
                    sokClient.Close();
                    break;
                }
                // Zero bytes means the peer closed. As in the error paths, the client is removed
                // from all three collections and its socket closed.
                if (result <= 0)
                {
                    dict.Remove(sokClient.RemoteEndPoint.ToString());
                    dictThread.Remove(sokClient.RemoteEndPoint.ToString());
                    CilentIpList.Remove(sokClient.RemoteEndPoint.ToString());
                    sokClient.Close();
                    break;
                }

                if (arrMsgRecBytes[0] == 0)   //表示发送过来的是字符串
                {
                    string str = Encoding.UTF8.GetString(arrMsgRecBytes, 1, result - 1);
                    ShowMsg( str);
                    // The text Operate_1 queues an OperationCommand with Index 1 on
                    // MainForm.OperateList.
                    if (str == "Operate_1")
                    {
                        MainForm.OperateList.Add(OperationCommand.init(1));
                    }
                }
            }
        }

        
        
        /// <summary>
        /// Frames the text with a leading 0 tag byte, the layout RecMsg expects, so "hi" becomes 00
        /// 68 69. A null or empty ip sends nothing, and an ip missing from dict throws.
        /// </summary>
        private static void SendMessage(string strMsg,string ip)
        {
            byte[] sendByte = Encoding.UTF8.GetBytes(strMsg);
            byte[] sendBytes = new byte[sendByte.Length + 1];
            sendBytes[0] = 0; //表示发输的内容是string
            //将sendByte的数据从0开始复制 复制到 sendBytes中， 从1开始复制  ，复制长度为sendByte.Length
            Buffer.BlockCopy(sendByte, 0, sendBytes, 1, sendByte.Length);
            if (!string.IsNullOrEmpty(ip))
            {
                dict[ip].Send(sendBytes);
                ShowMsg(strMsg);
            }
        }
        /// <summary>
        /// Listens on loopback only, so only local processes can connect; the client side uses the
        /// same port.
        /// </summary>
        public static bool  InitSocket()
        {
            int port = 5910;
            return SocketStart("127.0.0.1" , port);
        }
        #endregion

        #region Cilent
        private static Thread threadClient = null; //负责接收客户端连接请求的线程
        private static Socket sockClient = null;

        /// <summary>
        /// On a failed connection the socket error is shown in a message box and false is returned.
        /// On success a background thread reads replies.
        /// </summary>
        public static bool CilentSocketConnect(string _ip,int port)
        {
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(_ip), port);
            sockClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                sockClient.Connect(point);
            }
            catch (SocketException ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            threadClient = new Thread(CilentRecMsg) { IsBackground = true };
            threadClient.Start();
            return true;
          
        }

        /// <summary>
        /// Reads frames in the same tag-byte layout as RecMsg. Text is decoded but not used, and
        /// the loop ends on close or error.
        /// </summary>
        private static void CilentRecMsg()
        {
            while (true)
            {
                byte[] arrMsgRecBytes = new byte[1024 * 1024 * 2];
                int result = -1;
                try
                {
                    result = sockClient.Receive(arrMsgRecBytes);//接收数据
                }
                catch (SocketException)
                {
                    break;
                }
                catch (Exception)
                {
                    break;
                }
                if (result <= 0)
                {
                    break;
                }

                if (arrMsgRecBytes[0] == 0)   //表示发送过来的是字符串
                {
                    string str = Encoding.UTF8.GetString(arrMsgRecBytes, 1, result - 1);
                }             
            }
        }
        /// <summary>
        /// Requires a successful CilentSocketConnect first, because sockClient stays null until
        /// then.
        /// </summary>
        public static void CilentSendMsg(string strMsg)
        {
            byte[] sendByte = Encoding.UTF8.GetBytes(strMsg);
            byte[] sendBytes = new byte[sendByte.Length + 1];
            sendBytes[0] = 0; //表示发输的内容是string
            //将sendByte的数据从0开始复制 复制到 sendBytes中， 从1开始复制  ，复制长度为sendByte.Length
            Buffer.BlockCopy(sendByte, 0, sendBytes, 1, sendByte.Length);
            sockClient.Send(sendBytes);
            ShowMsg(strMsg);
        }

        /// <summary>
        /// Has no body, so every status text passed to it is discarded.
        /// </summary>
        static void ShowMsg(string str)
        {
        }
        public static bool InitSocketCilent()
        {
            int port = 5910;
            return CilentSocketConnect("127.0.0.1", port);
        }
        #endregion

        #region IO
        /// <summary>
        /// 检查文件是否被占用
        /// </summary>
        /// <param name="fileFullName">完整路径名</param>
        /// <returns>true-已被占用，false-未被占用或文件不存在</returns>
        public static bool FileIsUsed(string fileFullName)
        {
            // Opening with FileShare.None fails while any other handle is open on the file. Any
            // exception counts as in use, and a missing file counts as free.
            bool result = false;

            if (!System.IO.File.Exists(fileFullName))
            {
                result = false;
            }
            else
            {

                System.IO.FileStream fs = null;
                try
                {
                    fs = System.IO.File.Open(fileFullName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
                    result = false;

                }
                catch (System.IO.IOException)
                {
                    result = true;
                }
                catch (Exception)
                {
                    result = true;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            return result;
        }
        #endregion

        #region Splash
        /// <summary>
        /// Assigned on the splash thread; TryStart checks it for null before closing it.
        /// </summary>
        static Splash Splash = null;
        public static bool StartSplash()
            {
            // The splash gets its own STA thread and message loop. As a background thread it does
            // not keep the process alive.
            Thread splashThread=new Thread(delegate()
                {
                    Splash = new Splash();
                    Splash.TopMost = true;
                    Splash.ShowInTaskbar = false;
                    Splash.BringToFront();
                    Splash.StartPosition = FormStartPosition.CenterScreen;
                    Application.Run(Splash);
                }) { IsBackground = true };
            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.Start();
            return true;
        }
        public static bool CloseSplash()
        {
            
            try
            {
                // Close must run on the splash's own thread, so Invoke marshals it there. Any
                // failure, such as the handle not being created yet, returns false.
                Splash.Invoke(new MethodInvoker(Splash.Close));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region ErrorPage
        static ErrorPage ErrorPage = null;
        /// <summary>
        /// 打开ErrorPage
        /// </summary>
        /// <returns></returns>
        public static bool StartErrorPage()
        {
            // ErrorPage receives InternetError. Run blocks until its loop ends, so this method
            // returns only after ErrorPage closes.
            ErrorPage = new ErrorPage(InternetError);
            Application.Exit();
            //取出Exit留给本线程的退出消息(Mono), 否则Run立即返回
            Application.DoEvents();
            Application.Run(ErrorPage);
            return true;
        }
        /// <summary>
        /// 关闭ErrorPage
        /// </summary>
        /// <returns></returns>
        public static bool CloseErrorPage()
        {
            // Ends the message loops, which returns control from the Run call in StartErrorPage.
            Application.Exit();
            return true;
        }
        #endregion
    }
}
