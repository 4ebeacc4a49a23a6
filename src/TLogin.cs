using QQGroup.AppObject;
using System.Drawing;
using System.Windows.Forms;
using quaravel;

namespace QQGroup.AppLogin
{
    public class TLogin : Form
    {
        TextBox txtName = new TextBox { Location = new Point(80, 20), Width = 170 };
        TextBox txtPwd = new TextBox { Location = new Point(80, 55), Width = 170, UseSystemPasswordChar = true };
        TUserInfo loginUser;

        public TLogin()
        {
            Text = PubilcValue.RWXCom.GetOEM("Title") + " - 登录";
            ClientSize = new Size(280, 135);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Button btnLogin = new Button { Text = "登录", Location = new Point(80, 95) };
            Button btnCancel = new Button { Text = "取消", Location = new Point(175, 95), DialogResult = DialogResult.Cancel };
            btnLogin.Click += (s, e) => Login();
            AcceptButton = btnLogin;
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { new Label { Text = "账号：", Location = new Point(20, 23), Width = 60 }, txtName, new Label { Text = "密码：", Location = new Point(20, 58), Width = 60 }, txtPwd, btnLogin, btnCancel });
        }

        public DialogResult ShowDialog(out TUserInfo user)
        {
            DialogResult result = ShowDialog();
            user = loginUser;
            return result;
        }

        /// <summary>
        /// 命令行登录：填入账号密码，窗口显示后立即登录
        /// </summary>
        public DialogResult ShowDialog(ref TUserInfo user, string loginName, string loginPwd)
        {
            txtName.Text = loginName;
            txtPwd.Text = loginPwd;
            Shown += (s, e) => Login();
            return ShowDialog(out user);
        }

        void Login()
        {
            string message;
            if (string.IsNullOrWhiteSpace(txtName.Text) || string.IsNullOrEmpty(txtPwd.Text))
                MsgBox.Show(MsgBox.MsgBoxType.Warn, this, "请输入账号和密码！");
            else if (!PubilcValue.RWXCom.Login(txtName.Text.Trim(), txtPwd.Text, out message))
                MsgBox.Show(MsgBox.MsgBoxType.Warn, this, message);
            else
            {
                loginUser = new TUserInfo { UserName = txtName.Text.Trim() };
                DialogResult = DialogResult.OK;
            }
        }
    }
}
