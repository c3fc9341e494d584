/*
 * Holds one row of the AccountList table, with one property per column; in the tests, GetModelById
 * returns it.
 */
namespace MultiDataANalysis_Model
{
    /// <summary>
    /// 表名:AccountList
    /// 表说明:账号表
    /// </summary>
    public class AccountList
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string IDNumber { get; set; }
        /// <summary>
        /// The tests expect 0 on added rows, and expect searches and the company lookup to find
        /// only rows with 0.
        /// </summary>
        public int AccountType { get; set; }
        public string Position { get; set; }
        public string Address { get; set; }
        public string AddUser { get; set; }
        public string Addtime { get; set; }
        public string AddCompany { get; set; }
        public int AddType { get; set; }
        public string Remark { get; set; }
        public string Spare1 { get; set; }
        public string Spare2 { get; set; }
        public string Spare3 { get; set; }
    }
}
