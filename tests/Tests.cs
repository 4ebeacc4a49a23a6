using QQGroup.AppLogin;
using QQGroup.AppObject;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class ProgramTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory + "/";

    // Runs the action while a timer closes the topmost open window every half second; returns what each one said.
    static List<string> Closing(Action action)
    {
        var said = new List<string>();
        var timer = new System.Windows.Forms.Timer { Interval = 500 };
        timer.Tick += (s, e) =>
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
            if (top == null) return;
            said.Add((string)top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(top) ?? top.Text);
            top.Close();
        };
        timer.Start();
        try { action(); } finally { timer.Dispose(); }
        return said;
    }

    static void Call(string method, params object[] args) =>
        typeof(TLogin).Assembly.GetType("QQGroup.AppStart.Program").GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    // A copy of the built program in a folder of its own, started as the README says, with the temp folder set apart.
    static Process Start(string name, string tmp)
    {
        string dir = Bin + name;
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        Directory.CreateDirectory(dir + "/Res");
        foreach (string file in new[] { "QQGroup.exe", "Stubs.dll", "libUpdateLab.so", "Res/Regsver32.bat", "Res/OEM" })
            File.Copy(Bin + file, Path.Combine(dir, file));
        var info = new ProcessStartInfo("mono", "QQGroup.exe") { WorkingDirectory = dir, UseShellExecute = false };
        info.EnvironmentVariables["TMPDIR"] = Bin + tmp;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        return Process.Start(info);
    }

    [Fact]
    public void FirstStartWritesOem2AndRestartsAsTheLauncher()
    {
        string dir = Bin + "launch/";
        try
        {
            using (Process first = Start("launch", "tmp/"))
                Assert.True(first.WaitForExit(30000));
            Assert.Equal(File.ReadAllText(dir + "Res/OEM"), File.ReadAllText(dir + "Res/OEM2"));
            for (int i = 0; i < 300 && File.Exists(dir + "QQGroup.exe"); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(dir + "QQGroup.exe"));
            Assert.True(File.Exists(dir + "启动程序.exe"));
        }
        finally
        {
            foreach (string proc in Directory.GetDirectories("/proc"))
                try
                {
                    if (File.ReadAllText(proc + "/cmdline").Contains(dir + "启动程序.exe"))
                        Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill();
                }
                catch (IOException) { }
        }
    }

    [Fact]
    public void StopsWithoutAVersionFile()
    {
        // Without MONO_IOMAP the `\Res\OEM` paths name no file here.
        Assert.Single(Closing(() => Call("Main", (object)new string[0])));
    }

    [Fact]
    public void StopsUnderTheTempFolder()
    {
        using (Process p = Start("temp", ""))
        {
            Assert.False(p.WaitForExit(8000)); // held by the warning
            p.Kill();
        }
        Assert.False(File.Exists(Bin + "temp/启动程序.exe"));
    }

    [Fact]
    public void CheckHostsRemovesTheVendorLinesOnly()
    {
        const string hosts = @"C:\Windows\System32\drivers\etc\hosts";
        File.WriteAllText(hosts, "127.0.0.1 localhost\n1.2.3.4 www.quaravel.example\n1.2.3.4 a.VENDOR-HUB.example\n");
        Assert.Single(Closing(() => Call("CheckHosts")));
        Assert.Equal("127.0.0.1 localhost" + Environment.NewLine, File.ReadAllText(hosts));
        File.WriteAllText(hosts, "127.0.0.1 localhost");
        Assert.Empty(Closing(() => Call("CheckHosts")));
        Assert.Equal("127.0.0.1 localhost", File.ReadAllText(hosts));
        File.Delete(hosts);
    }

    [Fact]
    public void CheckTimeAsksForTheServersDate()
    {
        DateTime serverTime = DateTime.Now.AddDays(2);
        var listener = new HttpListener();
        listener.Prefixes.Add(ConfigurationManager.AppSettings["TimeServer"]);
        listener.Start();
        listener.BeginGetContext(r =>
        {
            HttpListenerResponse response = listener.EndGetContext(r).Response;
            response.Headers.Add("Date", serverTime.ToUniversalTime().ToString("r"));
            response.Close();
        }, null);
        TextWriter stdout = Console.Out;
        var console = new StringWriter();
        Console.SetOut(console);
        try
        {
            Assert.Single(Closing(() => Call("CheckTime")));
            listener.Close();
            Assert.Empty(Closing(() => Call("CheckTime")));
        }
        finally { Console.SetOut(stdout); }
        Assert.Equal("SetDate " + serverTime.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine, console.ToString());
    }

    [Theory]
    [InlineData("", "请输入账号和密码！")]
    [InlineData("user", "授权服务器拒绝了登录：无法连接授权服务器。")]
    public void CommandLineLoginTriesAtOnce(string name, string told)
    {
        TUserInfo user = null;
        List<string> said = Closing(() => Assert.Equal(DialogResult.Cancel, new TLogin().ShowDialog(ref user, name, "pwd")));
        Assert.Equal(told, said.First());
        Assert.Equal(2, said.Count);
        Assert.Null(user);
    }
}
