/*
 * Reads and writes rows of the AccountList table through the parameterized helpers on
 * GlobGetDBStr: a company-name lookup by the closest matching account, a filtered search, an exact
 * account lookup, insert, update, fetch by Id, and a DataRow-to-model mapping. Insert and update
 * stamp the row with the logged-in user from BaseInfo.LoginUserModel and the current local time.
 * They clear BaseInfo's bank-account-name table after a successful write. Rows written here always
 * get AccountType 0 and AddType 1, which is the AccountType that the search and lookup queries
 * filter on.
 */
using DBHelperComm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace BankAccount_Search_BLL
{
    /// <summary>
    /// 银行账号查询BLL 
    /// </summary>
    public class BankAccountSearchManager
    {
        #region 根据公司帐号获取公司全称
        /// <summary>
        /// 根据公司帐号获取公司全称
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static string GetPublicAccountBankByPublicAccount(string account)
        {
            //基本账号和全称关联表只设置对公的，对私账号的不设关联公司全称
            if (string.IsNullOrWhiteSpace(account) || account.Trim().Length < 5)
            {
                // Input that is blank or shorter than five characters after trimming returns empty
                // with no query; the Substring(0,5) below would throw on shorter text.
                return string.Empty;
            }
            StringBuilder strSql = new StringBuilder();
            // Top 1 keeps the single best candidate under the descending order below, and
            // LEN(Spare1)>0 skips rows that have no stored name.
            strSql.Append("select  top 1 Spare1 from AccountList ");
            // The LIKE pattern restricts candidates to accounts that share the first five
            // characters; for example, "  6222021234 " trims to "6222021234" and gives the pattern
            // "62220%".
            strSql.Append(" where AccountType=0 And LEN(Spare1)>0 And Account LIKE @accountBin");
            // Candidates are ranked by the value dbo.FN_Resemble_order returns for the stored
            // account and the full trimmed input, highest first.
            strSql.Append(" ORDER BY dbo.FN_Resemble_order(Account,@account) DESC");
            SqlParameter[] parameters = {
					new SqlParameter("@accountBin", account.Trim().Substring(0,5)+"%"),
                    new SqlParameter("@account", SqlDbType.VarChar,200)
			};
            // The full trimmed account is bound separately from the prefix pattern because it is
            // only used for ranking.
            parameters[1].Value = account.Trim();
            DataSet ds = GlobGetDBStr.GetDataSet(strSql.ToString(), parameters);
            // When no row matches, the caller gets an empty string, the same result as for
            // too-short input.
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Column 0 is Spare1, returned as text.
                return ds.Tables[0].Rows[0][0].ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion

        #region 根据对公账号，对公账户名，对私账号，对私账户名 查询银行基本账号
        /// <summary>
        /// 根据对公账号，对公账户名，对私账号，对私账户名 查询银行基本账号
        /// </summary>
        /// <param name="bankAccountNumber"></param>
        /// <param name="bankAccountName"></param>
        /// <returns></returns>
        public static DataSet GetBankAccount(string bankAccountNumber, string bankAccountName)
        {
            // Only the WHERE clause is built here; the select prefix is added when the query runs,
            // so each condition below starts with "and".
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            // With both inputs blank, no further condition is added and every AccountType 0 row is
            // returned.
            strSql.Append(" where AccountType=0 ");
            #region 根据对公账号，对私账号查询
            if (!string.IsNullOrWhiteSpace(bankAccountNumber))
            {
                //含有通配符，按通配符拼接查询
                if (bankAccountNumber.Contains("*") || bankAccountNumber.Contains("?") || bankAccountNumber.Contains("%") || bankAccountNumber.Contains("_"))
                {
                    // In wildcard mode the input becomes the whole LIKE pattern with no
                    // surrounding %; for example, "6222*" becomes "6222%" and matches only
                    // accounts starting with 6222, while "62?2" becomes "62_2".
                    bankAccountNumber = bankAccountNumber.Replace("*", "%").Replace("?", "_");
                    strSql.Append(" and Account like @Account");
                    parameters.Add(new SqlParameter("@Account", bankAccountNumber));
                }
                else if (bankAccountNumber.Contains(","))
                {
                    // Entries are not trimmed, so "a, b" searches for " b"; because the wildcard
                    // test runs first, a comma list that contains * or % is treated as one LIKE
                    // pattern with the commas kept.
                    string[] accounts = bankAccountNumber.Split(',');
                    // Each entry gets its own placeholder (@Account0, @Account1, …) so the IN list
                    // stays parameterized; "a,b" yields "in (@Account0,@Account1)".
                    strSql.Append(" and Account in (" + string.Join(",", accounts.Select((item, i) => "@Account" + i)) + ")");
                    for (int i = 0; i < accounts.Length; i++)
                    {
                        // The parameter index must match the placeholder index generated above.
                        parameters.Add(new SqlParameter("@Account" + i, accounts[i]));
                    }
                }
                else
                {
                    strSql.Append(" and Account like @Account");
                    // Plain text is wrapped in % on both sides, so any account containing the
                    // input matches.
                    parameters.Add(new SqlParameter("@Account", "%" + bankAccountNumber + "%"));
                }
            }
            #endregion
            #region 根据对公账户名，账户名查询
            // The name filter uses the same three modes as the account filter, and when both are
            // given they are combined with AND.
            if (!string.IsNullOrWhiteSpace(bankAccountName))
            {
                //含有通配符，按通配符拼接查询
                if (bankAccountName.Contains("*") || bankAccountName.Contains("?") || bankAccountName.Contains("%") || bankAccountName.Contains("_"))
                {
                    bankAccountName = bankAccountName.Replace("*", "%").Replace("?", "_");
                    strSql.Append(" and Name like @Name");
                    parameters.Add(new SqlParameter("@Name", bankAccountName));
                }
                else if (bankAccountName.Contains(","))//含有逗号，按in查询
                {
                    // As with accounts, entries are not trimmed and empty entries match empty
                    // names.
                    string[] names = bankAccountName.Split(',');
                    strSql.Append(" and Name in (" + string.Join(",", names.Select((item, i) => "@Name" + i)) + ")");
                    for (int i = 0; i < names.Length; i++)
                    {
                        parameters.Add(new SqlParameter("@Name" + i, names[i]));
                    }
                }
                else  //全部为文字，只按文字查询
                {
                    strSql.Append(" and Name like @Name");
                    parameters.Add(new SqlParameter("@Name", "%" + bankAccountName + "%"));
                }
            }
            #endregion
            // strSql begins with a space, so concatenating it after the table name yields valid
            // SQL.
            return GlobGetDBStr.GetDataSet("select * from AccountList " + strSql, parameters.ToArray());
        }
        #endregion

        #region 根据银行账户查询银行账户信息
        /// <summary>
        /// 根据银行账户查询银行账户信息
        /// </summary>
        /// <param name="bankAccountNumber"></param>
        /// <returns></returns>
        public static DataSet GetBankAccountByBankAccountNumber(string bankAccountNumber)
        {
            // A null account is sent as DBNull; unlike GetBankAccount this is an exact equality
            // match with no wildcard handling.
            SqlParameter[] parameters = {
                    new SqlParameter("@Account", (object)bankAccountNumber ?? DBNull.Value) };
            return GlobGetDBStr.GetDataSet("select * from AccountList  where AccountType=0 and Account=@Account", parameters);
        }
        #endregion

        #region 新增银行账户
        /// <summary>
        /// 新增银行账户
        /// </summary>
        /// <param name="bankAccountNumber">银行账户</param>
        /// <param name="bankAccountName">银行账户名称</param>
        /// <param name="idNumber">身份证号</param>
        /// <param name="position">职务</param>
        /// <param name="address">供应商联系地址</param>
        /// <param name="homeBank">供应商开户行</param>
        /// <param name="cardCity">开户行城市</param>
        /// <param name="phoneNumber">供应商联系电话</param>
        /// <returns></returns>
        public static int AddBankAccount(string bankAccountNumber, string bankAccountName, string idNumber, string position, string address, string homeBank, string cardCity, string phoneNumber)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into AccountList(");
            strSql.Append("UserId,Account,Name,IDNumber,AccountType,Position,Address,AddUser,Addtime,AddCompany,AddType,Spare1,Spare2,Spare3)");
            strSql.Append(" values (");
            strSql.Append("@UserId,@Account,@Name,@IDNumber,@AccountType,@Position,@Address,@AddUser,@Addtime,@AddCompany,@AddType,@Spare1,@Spare2,@Spare3)");
            // Appending "select @@IDENTITY" in the same batch makes GetSingle return the identity
            // value generated by this insert.
            strSql.Append(";select @@IDENTITY");
            SqlParameter[] parameters = {
					new SqlParameter("@UserId", SqlDbType.Int,4),
					new SqlParameter("@Account", SqlDbType.VarChar,200),
					new SqlParameter("@Name", SqlDbType.VarChar,200),
					new SqlParameter("@IDNumber", SqlDbType.VarChar,50),
					new SqlParameter("@AccountType", SqlDbType.Int,4),
					new SqlParameter("@Position", SqlDbType.VarChar,200),
					new SqlParameter("@Address", SqlDbType.VarChar,600),
					new SqlParameter("@AddUser", SqlDbType.VarChar,50),
					new SqlParameter("@Addtime", SqlDbType.VarChar,50),
					new SqlParameter("@AddCompany", SqlDbType.VarChar,50),
					new SqlParameter("@AddType", SqlDbType.Int,4),
					new SqlParameter("@Spare1", SqlDbType.VarChar,200),
					new SqlParameter("@Spare2", SqlDbType.VarChar,200),
                    new SqlParameter("@Spare3", SqlDbType.VarChar,200)};
            // UserId and AddUser both take the logged-in user's Id, and AddCompany takes that
            // user's DepartmentId.
            parameters[0].Value = DBHelperComm.BaseInfo.LoginUserModel.Id;
            parameters[1].Value = bankAccountNumber;
            parameters[2].Value = bankAccountName;
            parameters[3].Value = idNumber;
            // AccountType 0 is the value the lookups above filter on, so rows added here are
            // visible to them.
            parameters[4].Value = 0;
            parameters[5].Value = position;
            parameters[6].Value = address;
            parameters[7].Value = DBHelperComm.BaseInfo.LoginUserModel.Id;
            // The add time is stored as local-time text in yyyy-MM-dd HH:mm:ss form, not as a date
            // type.
            parameters[8].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            parameters[9].Value = DBHelperComm.BaseInfo.LoginUserModel.DepartmentId;
            parameters[10].Value = 1;
            // The bank, bank city and phone number go into Spare1, Spare2 and Spare3. Spare1 is
            // the value that GetPublicAccountBankByPublicAccount returns.
            parameters[11].Value = homeBank;
            parameters[12].Value = cardCity;
            parameters[13].Value = phoneNumber;

            object obj = GlobGetDBStr.GetSingle(strSql.ToString(), parameters);
            // A null scalar result returns 0 without clearing the name table; otherwise the table
            // is cleared and the new identity is returned.
            if (obj == null)
            {
                return 0;
            }
            else
            {
                //银行账号名称，修改或者新增的账号实时更新
                DBHelperComm.BaseInfo.ClearBankAccountNameTable();
                // @@IDENTITY comes back as a numeric object, and Convert.ToInt32 turns it into the
                // new row's Id.
                return Convert.ToInt32(obj);
            }
        }
        #endregion

        #region 修改账户
        /// <summary>
        /// 修改账号
        /// </summary>
        /// <param name="bankAccountNumber">银行账户</param>
        /// <param name="bankAccountName">银行账户名称</param>
        /// <param name="idNumber">身份证号</param>
        /// <param name="position">职务</param>
        /// <param name="address">供应商联系地址</param>
        /// <param name="homeBank">供应商开户行</param>
        /// <param name="cardCity">开户行城市</param>
        /// <param name="phoneNumber">供应商联系电话</param>
        /// <param name="Id">主键</param>
        /// <returns></returns>
        public static bool EditBankAccount(string bankAccountNumber, string bankAccountName, string idNumber, string position, string address, string homeBank, string cardCity, string phoneNumber, int Id)
        {
            // Every column is overwritten, including UserId, AddUser, Addtime and AddCompany, so
            // after an edit they hold the editing user and edit time, not the creator's.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("update AccountList set ");
            strSql.Append("UserId=@UserId,");
            strSql.Append("Account=@Account,");
            strSql.Append("Name=@Name,");
            strSql.Append("IDNumber=@IDNumber,");
            strSql.Append("AccountType=@AccountType,");
            strSql.Append("Position=@Position,");
            strSql.Append("Address=@Address,");
            strSql.Append("AddUser=@AddUser,");
            strSql.Append("Addtime=@Addtime,");
            strSql.Append("AddCompany=@AddCompany,");
            strSql.Append("AddType=@AddType,");
            strSql.Append("Spare1=@Spare1,");
            strSql.Append("Spare2=@Spare2,");
            strSql.Append("Spare3=@Spare3");
            strSql.Append(" where Id=@Id");
            SqlParameter[] parameters = {
					new SqlParameter("@UserId", SqlDbType.Int,4),
					new SqlParameter("@Account", SqlDbType.VarChar,200),
					new SqlParameter("@Name", SqlDbType.VarChar,220),
					new SqlParameter("@IDNumber", SqlDbType.VarChar,50),
					new SqlParameter("@AccountType", SqlDbType.Int,4),
					new SqlParameter("@Position", SqlDbType.VarChar,200),
					new SqlParameter("@Address", SqlDbType.VarChar,600),
					new SqlParameter("@AddUser", SqlDbType.VarChar,50),
					new SqlParameter("@Addtime", SqlDbType.VarChar,50),
					new SqlParameter("@AddCompany", SqlDbType.VarChar,50),
					new SqlParameter("@AddType", SqlDbType.Int,4),
					new SqlParameter("@Spare1", SqlDbType.VarChar,200),
					new SqlParameter("@Spare2", SqlDbType.VarChar,200),
                    new SqlParameter("@Spare3", SqlDbType.VarChar,200),
					new SqlParameter("@Id", SqlDbType.Int,4)};
            parameters[0].Value = DBHelperComm.BaseInfo.LoginUserModel.Id;
            parameters[1].Value = bankAccountNumber;
            parameters[2].Value = bankAccountName;
            parameters[3].Value = idNumber;
            // AccountType and AddType are reset to 0 and 1 on every edit, the same values the
            // insert uses.
            parameters[4].Value = 0;
            parameters[5].Value = position;
            parameters[6].Value = address;
            parameters[7].Value = DBHelperComm.BaseInfo.LoginUserModel.Id;
            parameters[8].Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            parameters[9].Value = DBHelperComm.BaseInfo.LoginUserModel.DepartmentId;
            parameters[10].Value = 1;
            parameters[11].Value = homeBank;
            parameters[12].Value = cardCity;
            parameters[13].Value = phoneNumber;
            parameters[14].Value = Id;

            // Rows is the affected-row count, and the update touches at most the row whose Id
            // matches.
            int rows = GlobGetDBStr.ExcuteSQL(strSql.ToString(), parameters);

            // When no row has the given Id, the method returns false and leaves the name table as
            // it is.
            if (rows > 0)
            {
                //银行账号名称，修改或者新增的账号实时更新
                DBHelperComm.BaseInfo.ClearBankAccountNameTable();
                return true;
            }
            return false;
        }
        #endregion

        #region 根据Id（int）获取账号详情
        /// <summary>
        /// 根据Id（int）获取账号详情
        /// </summary>
        public static MultiDataANalysis_Model.AccountList GetModelById(string Id)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select  top 1 Id,UserId,Account,Name,IDNumber,AccountType,Position,Address,AddUser,Addtime,AddCompany,AddType,Remark,Spare1,Spare2,Spare3 from AccountList ");
            strSql.Append(" where Id=@Id");
            // The query has no AccountType filter, so it returns the row for any Id.
            SqlParameter[] parameters = {
					new SqlParameter("@Id", SqlDbType.Int,4)			};
            // The string Id is assigned to an Int parameter; it is converted when the command
            // runs, so non-numeric text fails there rather than here.
            parameters[0].Value = Id;

            DataSet ds = GlobGetDBStr.GetDataSet(strSql.ToString(), parameters);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return DataRowToModel(ds.Tables[0].Rows[0]);
            }
            else
            {
                // A missing Id gives null, not an empty model.
                return null;
            }
        }
        #endregion

        #region Model
        /// <summary>
        /// 表名:AccountList
        /// 表说明:账号表
        /// </summary>
        public static MultiDataANalysis_Model.AccountList DataRowToModel(DataRow row)
        {
            // A null row yields a model with only default values.
            MultiDataANalysis_Model.AccountList model = new MultiDataANalysis_Model.AccountList();
            if (row != null)
            {
                // The DataRow indexer returns DBNull rather than null for database nulls, and
                // DBNull prints as "", so the empty-string test is what skips null integer columns
                // before int.Parse.
                if (row["Id"] != null && row["Id"].ToString() != "")
                {
                    // int.Parse throws if the column holds text that is not an integer.
                    model.Id = int.Parse(row["Id"].ToString());
                }
                if (row["UserId"] != null && row["UserId"].ToString() != "")
                {
                    model.UserId = int.Parse(row["UserId"].ToString());
                }
                // For text columns a database null passes the null check and becomes "", not null.
                if (row["Account"] != null)
                {
                    model.Account = row["Account"].ToString();
                }
                if (row["Name"] != null)
                {
                    model.Name = row["Name"].ToString();
                }
                if (row["IDNumber"] != null)
                {
                    model.IDNumber = row["IDNumber"].ToString();
                }
                if (row["AccountType"] != null && row["AccountType"].ToString() != "")
                {
                    model.AccountType = int.Parse(row["AccountType"].ToString());
                }
                if (row["Position"] != null)
                {
                    model.Position = row["Position"].ToString();
                }
                if (row["Address"] != null)
                {
                    model.Address = row["Address"].ToString();
                }
                if (row["AddUser"] != null)
                {
                    model.AddUser = row["AddUser"].ToString();
                }
                if (row["Addtime"] != null)
                {
                    // Addtime is copied as text, matching how insert and update store it.
                    model.Addtime = row["Addtime"].ToString();
                }
                if (row["AddCompany"] != null)
                {
                    model.AddCompany = row["AddCompany"].ToString();
                }
                if (row["AddType"] != null && row["AddType"].ToString() != "")
                {
                    model.AddType = int.Parse(row["AddType"].ToString());
                }
                // Remark is read here but is never written by AddBankAccount or EditBankAccount.
                if (row["Remark"] != null)
                {
                    model.Remark = row["Remark"].ToString();
                }
                // The row must contain every column read here, because the indexer throws for a
                // missing column name.
                if (row["Spare1"] != null)
                {
                    // Spare1, Spare2 and Spare3 hold the bank, bank city and phone number in rows
                    // written by AddBankAccount and EditBankAccount.
                    model.Spare1 = row["Spare1"].ToString();
                }
                if (row["Spare2"] != null)
                {
                    model.Spare2 = row["Spare2"].ToString();
                }
                if (row["Spare3"] != null)
                {
                    model.Spare3 = row["Spare3"].ToString();
                }
            }
            return model;
        }
        #endregion
    }
}
