// Stand-in for quaravel, the maker's shared library, which is not in this repository.
using System;
using System.Configuration;
using System.Net;
using System.Windows.Forms;

namespace quaravel
{
    public static class MsgBox
    {
        public enum MsgBoxType { Ok, Warn }

        public static DialogResult Show(MsgBoxType type, IWin32Window owner, string text)
        {
            return MessageBox.Show(owner, text, "提示", MessageBoxButtons.OK, type == MsgBoxType.Warn ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }
    }

    public static class quaravel
    {
        /// <summary>
        /// 时间服务器(App.config 的 TimeServer)应答的 Date，无应答时为 DateTime.MinValue
        /// </summary>
        public static DateTime GetServerTime()
        {
            try
            {
                WebRequest request = WebRequest.Create(ConfigurationManager.AppSettings["TimeServer"]);
                request.Timeout = 5000;
                using (WebResponse response = request.GetResponse())
                    return DateTime.Parse(response.Headers["Date"]);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }

    public static class Time
    {
        // The system clock is not set on this machine: the date asked for is written to the console.
        public static void SetDate(DateTime date)
        {
            Console.WriteLine("SetDate " + date.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}

namespace quaravel.UserCenter
{
    public class getNewOem
    {
        public string NewOem;

        // The maker's OEM service is not here: the OEM text given is handed back.
        public static getNewOem GetNewOem(string oem, int timeout)
        {
            return new getNewOem { NewOem = oem };
        }
    }
}
