// Stand-in for RWXComLibrary, the licence and sign-in service, whose server is not here.
// It keeps the OEM text it is given and always refuses a login, as a licence server that can't be reached.
using RWXComLibrary.APISdk.ServiceAPI;
using RWXComLibrary.Enumeration;
using System.Windows.Forms;

namespace RWXComLibrary.Enumeration
{
    public enum EnumerationOutCauses { TIMEOUT_OUT, SERVICE_OUT, AUTHORITY_OUT }

    public enum EnumerationServerLoc { S_Home, S_OverSeas }
}

namespace RWXComLibrary.APISdk.ServiceAPI
{
    public delegate void LoginOutHandle(EnumerationOutCauses OutCode);
}

namespace RWXComLibrary.Service
{
    public class RWXCom
    {
        string oem = "";

        public EnumerationServerLoc ServiceLoc = EnumerationServerLoc.S_Home;

        public event LoginOutHandle LoginOut;

        public void Init(IWin32Window owner, int timeout, string softName, string oem, int interval)
        {
            this.oem = oem ?? "";
        }

        /// <summary>
        /// 读取OEM文本中 key=value 一行的值
        /// </summary>
        public string GetOEM(string key)
        {
            foreach (string line in oem.Split('\n'))
            {
                if (line.StartsWith(key + "="))
                    return line.Substring(key.Length + 1).Trim();
            }
            return "";
        }

        public bool Login(string userName, string passWord, out string message)
        {
            message = "授权服务器拒绝了登录：无法连接授权服务器。";
            return false;
        }
    }
}
