using RWXComLibrary.Service;
using System;

namespace QQGroup.AppObject
{
    public static class PubilcValue
    {
        /// <summary>
        /// 授权服务
        /// </summary>
        public static RWXCom RWXCom = new RWXCom();
    }

    public static class Constant
    {
        /// <summary>
        /// 版本信息(Res\OEM2 的内容)
        /// </summary>
        public static string OEM2 = "";
    }

    public static class Variable
    {
        /// <summary>
        /// 数据目录
        /// </summary>
        public static string DataDir = AppDomain.CurrentDomain.BaseDirectory + "Data\\";
    }

    /// <summary>
    /// 登录的用户
    /// </summary>
    public class TUserInfo
    {
        public string UserName;
    }
}
