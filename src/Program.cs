/*
 * Starts the desktop application: it settles the OEM text that configures the service client,
 * refuses to run from the temp folder, warns when run from the system drive on newer Windows,
 * initializes the service client and decodes optional login arguments. It then runs environment
 * checks before the login dialog and the main window. The checks strip hosts-file lines naming
 * listed domains, relaunch the program under a fixed launcher file name, hand off to a native
 * updater, and reset the clock when it is a day or more away from server time. A logout event from
 * the service client closes the main window, reports the cause and ends the process.
 */
using QQGroup.AppLogin;
using QQGroup.AppMain;
using QQGroup.AppObject;
using RWXComLibrary.APISdk.ServiceAPI;
using RWXComLibrary.Enumeration;
using RWXComLibrary.Service;
using Sunisoft.IrisSkin;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using quaravel.UserCenter;
using quaravel;

namespace QQGroup.AppStart
{
    static class Program
    {
        /// <summary>
        /// The Unicode entry point is imported, and every StringBuilder is marshalled as a
        /// wide-character string pointer.
        /// </summary>
        [DllImport("UpdateLab.dll", EntryPoint = "CheckUpdateV2W", CharSet = CharSet.Unicode)]
        public static extern void CheckUpdateV2(IntPtr Handle, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder CheckURL, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder BasePath, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder MainProgramName, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder RestartProgramName, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder RestartParam, bool ForcedUpdate, bool ShutdownProgram, bool AutoComplete);
        [DllImport("UpdateLab.dll", EntryPoint = "GetUpdateStats")]
        static extern bool GetUpdateStats();

        /// <summary>
        /// Kept static so the logout handler can reach the window; it stays null until a login
        /// succeeds.
        /// </summary>
        static TMainForm MainForm;

        /// <summary>
        ///  应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] Args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // OEM2 caches the derived OEM text. When it is absent, OEM must exist and is converted
            // once; the result is written to OEM2 so later starts take the else branch. An empty
            // conversion result writes nothing and leaves Constant.OEM2 unset.
            if (!File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\Res\OEM2"))
            {
                if (!File.Exists(System.AppDomain.CurrentDomain.BaseDirectory + @"\Res\OEM"))
                {
                    MessageBox.Show("未发现版本信息文件，程序停止运行，请联系客服索要或到官网下载最新软件安装包使用！");
                    return;
                }

                var result = getNewOem.GetNewOem(File.ReadAllText(System.AppDomain.CurrentDomain.BaseDirectory + @"\Res\OEM"), 10);
                if (!string.IsNullOrEmpty(result.NewOem))
                {
                    File.WriteAllText(System.AppDomain.CurrentDomain.BaseDirectory + @"\Res\OEM2", result.NewOem, Encoding.UTF8);
                    Constant.OEM2 = result.NewOem;
                }
            }
            else
            {
                Constant.OEM2 = File.ReadAllText(System.AppDomain.CurrentDomain.BaseDirectory + @"\Res\OEM2", Encoding.UTF8);
            }

            // A start path inside the temp folder means the program was launched straight from an
            // archive viewer's extraction folder.
            if (Application.StartupPath.Contains(Path.GetTempPath()))
            {
                quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Warn, null, "不要在压缩包中直接运行主程序文件，请解压后使用！");
                return;
            }

            string systemDirectory = Environment.SystemDirectory;
            string startupPath = Application.StartupPath;
            var osVersion = Environment.OSVersion.Version;
            var version = new Version("6.2");
            // The first three characters are the drive root, so "C:\Windows\system32" and
            // "C:\Tools\App" both give "C:\" and match. The comparison is ordinal, so "c:\" would
            // not match "C:\". Only Windows 6.2 or later triggers the prompt.
            if (string.Compare(systemDirectory, 0, startupPath, 0, 3, StringComparison.Ordinal) == 0 && osVersion.CompareTo(version) >= 0)
            {
                if (MessageBox.Show("检测到您的软件在系统盘下运行，可能会导致部分功能失效。若出现这种情况，请将软件文件夹移动到非系统盘下使用！是否继续运行", "检测到您的软件在系统盘下运行", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }
            }

            // Init runs before CheckSystem and the Title check, which both read OEM values through
            // GetOEM.
            PubilcValue.RWXCom.Init(null, 10, "qunchengyuan", Constant.OEM2, 86400);


            string cmd = "";
            string loginName = "";
            string loginPwd = "";
            // Arguments are joined with no separator and Base64-decoded with the system ANSI code
            // page; the text must hold a comma, or reading s[1] fails. For example, "YSxi" decodes
            // to "a,b", giving name "a" and password "b". Base64 has no spaces, so CheckUpdate's
            // space-joined relaunch arguments decode the same way.
            if (Args.Length > 0)
            {
                foreach (string k in Args)
                    cmd += k;
                byte[] bytes = Convert.FromBase64String(cmd);
                string str = Encoding.Default.GetString(bytes);
                string[] s = str.Split(',');
                loginName = s[0];
                loginPwd = s[1];
            }

            // 检测系统环境
            CheckSystem(PubilcValue.RWXCom.GetOEM("website"), Args);


            // An empty Title means the OEM values could not be obtained, so startup stops here.
            if (string.IsNullOrEmpty(PubilcValue.RWXCom.GetOEM("Title")))
            {
                quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Warn, null, "获取版本信息失败，请稍后重试！");
                return;
            }
            // 登录验证
            TUserInfo user = default(TUserInfo);
            QQGroup.AppLogin.TLogin fLogin = new QQGroup.AppLogin.TLogin();
            // The handler is attached before the login dialog, so a logout during login also ends
            // the process.
            PubilcValue.RWXCom.LoginOut += new LoginOutHandle(RWXCom_LoginOut);
            using (Sunisoft.IrisSkin.SkinEngine _se = new Sunisoft.IrisSkin.SkinEngine())
            {
                _se.SkinFile = Variable.DataDir + "skin.ssk";
                _se.SkinDialogs = false;

                // Without arguments the dialog starts empty; otherwise it receives the decoded
                // name and password. Any result other than OK lets Main return without a main
                // window.
                if ((string.IsNullOrEmpty(cmd) ? fLogin.ShowDialog(out user) : fLogin.ShowDialog(ref user, loginName, loginPwd)) == DialogResult.OK)
                {
                    using (MainForm = new TMainForm(user))
                    {
                        MainForm.ShowDialog();
                        // Exit ends the process as soon as the main window closes, including any
                        // threads the service client still runs.
                        Environment.Exit(0);
                    }
                }
            }
        }

        /// <summary>
        /// The event may arrive off the UI thread, so Invoke runs Close on the thread that owns the
        /// form. Causes not listed show no message, and the process exits whether or not a main
        /// window exists.
        /// </summary>
        static void RWXCom_LoginOut(EnumerationOutCauses OutCode)
        {
            if (MainForm != null)
            {
                MainForm.Invoke(new Action(MainForm.Close));

                switch (OutCode)
                {
                    case EnumerationOutCauses.TIMEOUT_OUT:
                        quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Warn, null, "您的使用时间已到，请联系客服续费。");
                        break;
                    case EnumerationOutCauses.SERVICE_OUT:
                        quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Warn, null, "通讯错误。");
                        break;
                    case EnumerationOutCauses.AUTHORITY_OUT:
                        quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Warn, null, "您的登录密码可能被修改或不正确，您被迫下线！请重新登录软件，如还有问题请与管理员联系！");
                        break;
                }
            }
            Environment.Exit(0);
        }


        /// <summary>
        /// Hosts cleaning runs first, so the update check and time query work against the cleaned
        /// file. CheckUpdate may relaunch and exit, in which case CheckTime runs only in the
        /// relaunched copy.
        /// </summary>
        static void CheckSystem(string Website, string[] args)
        {
            CheckHosts();
            CheckUpdate(Website, args);
            CheckTime();
        }
        
        static void CheckHosts()
        {
            if (File.Exists(@"C:\Windows\System32\drivers\etc\hosts"))
            {
                try
                {
                    StringBuilder HostString = new StringBuilder();
                    bool hijackFound = false;
                    using (StreamReader sr = new StreamReader(@"C:\Windows\System32\drivers\etc\hosts", System.Text.Encoding.Default))
                    {
                        while (!sr.EndOfStream)
                        {
                            string ln = sr.ReadLine();
                            // Each line is lower-cased before matching, so a line is dropped if
                            // any listed domain appears anywhere in it, including in comments.
                            if (ln.ToLower().IndexOf("quaravel.example") >= 0 || ln.ToLower().IndexOf("vendor-mail.example") >= 0 || ln.ToLower().IndexOf("vendor-send.example") >= 0 || ln.ToLower().IndexOf("vendor-marketing.example") >= 0 || ln.ToLower().IndexOf("vendor-software.example") >= 0 || ln.ToLower().IndexOf("vendor-tools.example") >= 0 || ln.ToLower().IndexOf("vendor-portal.example") >= 0 || ln.ToLower().IndexOf("vendor-search.example") >= 0 || ln.ToLower().IndexOf("vendor-hub.example") >= 0)
                            {
                                hijackFound = true;
                            }
                            else
                                HostString.AppendLine(ln);
                        }
                    }
                    // The file is rewritten only when a line was dropped. AppendLine ends every
                    // kept line with CRLF, so the rewrite also normalizes line endings. Any read
                    // or write error ends up in the catch below.
                    if (hijackFound)
                    {
                        quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Ok, null, "官方检测到您的系统hosts文件被盗版、破解版软件劫持，可能导致软件无法正常运行或软件官网无法打开。\n点击确定后将自动修复，若360等杀毒软件拦截，请允许操作，以便软件可以正常使用！！！");
                        using (StreamWriter sw = new StreamWriter(@"C:\Windows\System32\drivers\etc\hosts", false, Encoding.Default))
                        {
                            sw.Write(HostString.ToString());
                        }
                    }
                }
                catch
                {
                    quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Warn, null, "软件无法恢复您被劫持的hosts文件，请确认是否已经关闭电脑上的杀毒软件或系统感染病毒！\n若还是无法修复，请尝试用360等工具修复一下系统！");
                }
            }
        }
        
        /// <summary>
        /// 检查系统时间是否有异常
        /// </summary>
        static void CheckTime()
        {
            DateTime ServerTime = quaravel.quaravel.GetServerTime();
            // MinValue marks a server time that could not be read, and the clock is then left
            // alone.
            if (ServerTime != DateTime.MinValue)
            {
                long ticksApart = Math.Abs((ServerTime - DateTime.Now).Ticks);
                // The threshold is 86400 seconds. A gap of 23 hours 59 minutes (86340 s) changes
                // nothing; a gap of 25 hours (90000 s) resets the clock.
                if ((ticksApart / TimeSpan.TicksPerSecond) >= 60 * 60 * 24)
                {
                    quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Ok, null, "软件检测到您的系统时间异常。\n这可能会造成您使用软件时发生未知错误，造成软件无法正常使用。\n点击确定后软件将自动帮助你校对系统时间。\n若360等杀毒软件拦截，请允许操作，以便软件可以正常使用！！！");
                    quaravel.Time.SetDate(ServerTime);
                }
            }
        }

        /// <summary>
        /// 自动更新
        /// </summary>
        static void CheckUpdate(string url, string[] args)
        {
            //复制自身到同文件夹下
            if (!Path.GetFileName(Application.ExecutablePath).Equals("启动程序.exe", StringComparison.OrdinalIgnoreCase))
            {
                // A first run under any other file name copies itself to the launcher name,
                // records its own path in ExecutablePath.txt, starts the copy with the same
                // arguments and exits. If the exe copy fails, the update check is skipped; a
                // failed config copy is only logged.
                if (File.Exists(Application.StartupPath + "\\启动程序.exe"))
                    File.Delete(Application.StartupPath + "\\启动程序.exe");
                if (File.Exists(Application.StartupPath + "\\启动程序.exe.config"))
                    File.Delete(Application.StartupPath + "\\启动程序.exe.config");

                try
                {
                    File.Copy(Application.ExecutablePath, Application.StartupPath + "\\启动程序.exe");
                }
                catch (Exception ex)
                {
                    quaravel.MsgBox.Show(quaravel.MsgBox.MsgBoxType.Warn, null, ex.Message);
                    return;
                }

                try
                {
                    File.Copy(Application.ExecutablePath + ".config", Application.StartupPath + "\\启动程序.exe.config");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                File.WriteAllText(Application.StartupPath + "\\ExecutablePath.txt", Application.ExecutablePath, Encoding.UTF8);

                Process.Start(Path.Combine(Application.StartupPath, "启动程序.exe"), string.Join(" ", args));
                Environment.Exit(0);
            }

            //删除启动程序升级产生的多余文件
            if (File.Exists(Application.StartupPath + "\\ExecutablePath.txt"))
            {
                // The launcher's first run deletes the original exe, its config and the record. A
                // blank record is left in place and deletes nothing.
                var executablePath = File.ReadAllText(Application.StartupPath + "\\ExecutablePath.txt");
                if (!string.IsNullOrWhiteSpace(executablePath))
                {
                    try
                    {
                        File.Delete(executablePath);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    try
                    {
                        File.Delete(executablePath + ".config");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    try
                    {
                        File.Delete(Application.StartupPath + "\\ExecutablePath.txt");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }

            // Both the main and restart names are the launcher's file name, because only the
            // launcher reaches this call. Forced update and shutdown are always requested, and
            // automatic completion only for the overseas server location.
            CheckUpdateV2(IntPtr.Zero,
                new StringBuilder("http://update.vendor-hub.example/CheckUpdate.php?skey=YOUR_UPDATE_KEY"),
                new StringBuilder(Application.StartupPath + "\\"),
                new StringBuilder(Path.GetFileName(Application.ExecutablePath)),
                new StringBuilder(Path.GetFileName(Application.ExecutablePath)),
                new StringBuilder(string.Join(" ", args)),
                true, true
                , PubilcValue.RWXCom.ServiceLoc == EnumerationServerLoc.S_OverSeas
            );
            // The batch file is started without waiting for it to finish.
            Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\Res\\Regsver32.bat");
        }
    }
}
