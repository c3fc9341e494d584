using System.Data;

namespace DBHelperComm
{
    /// <summary>
    /// 全局基础信息
    /// </summary>
    public static class BaseInfo
    {
        /// <summary>
        /// 当前登录用户，由调用程序登录后设置
        /// </summary>
        public static LoginUser LoginUserModel { get; set; }

        /// <summary>
        /// 缓存的银行账号名称表，由程序其他部分加载
        /// </summary>
        public static DataTable BankAccountNameTable;

        /// <summary>
        /// 清空银行账号名称缓存，下次读取时重新加载
        /// </summary>
        public static void ClearBankAccountNameTable()
        {
            BankAccountNameTable = null;
        }
    }

    /// <summary>
    /// 登录用户
    /// </summary>
    public class LoginUser
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
    }
}
