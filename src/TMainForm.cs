using QQGroup.AppObject;
using System.Drawing;
using System.Windows.Forms;

namespace QQGroup.AppMain
{
    /// <summary>
    /// 主窗口(其余部分不在本仓库中)
    /// </summary>
    public class TMainForm : Form
    {
        public TMainForm(TUserInfo user)
        {
            Text = PubilcValue.RWXCom.GetOEM("Title") + " - " + user.UserName;
            ClientSize = new Size(800, 600);
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
