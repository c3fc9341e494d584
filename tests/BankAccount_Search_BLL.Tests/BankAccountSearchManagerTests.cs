using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using BankAccount_Search_BLL;
using DBHelperComm;
using SqlServerStandIn;
using Xunit;

namespace BankAccount_Search_BLL.Tests
{
    /// <summary>Starts the SQL Server stand-in and sets up the library as a calling program does.</summary>
    public class StandInFixture : IDisposable
    {
        readonly StandInServer server = new StandInServer(0, Path.Combine(AppContext.BaseDirectory, "AccountList.sql"));

        public StandInFixture()
        {
            GlobGetDBStr.ConnectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=any";
            BaseInfo.LoginUserModel = new LoginUser { Id = 7, DepartmentId = 3 };
        }

        public void Dispose() => server.Stop();
    }

    // One class, so the tests that share the library's static state run one after another.
    public class BankAccountSearchManagerTests : IClassFixture<StandInFixture>
    {
        /// <summary>
        /// Only the account, name and home bank vary; ModelByIdHasEveryColumn shows the home bank
        /// stored in Spare1.
        /// </summary>
        static int Add(string account, string name, string homeBank) =>
            BankAccountSearchManager.AddBankAccount(account, name, "110101199001011234", "经理", "北京市", homeBank, "北京", "13800000000");

        static int[] Ids(DataSet ds) => ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Id"])).OrderBy(i => i).ToArray();

        [Fact]
        public void CompanyNameComesFromTheClosestAccount()
        {
            // Taking the padded number as 7100012340, 7100012345 matches it in nine leading
            // positions and 7100099999 in only five, so the closer row's bank is expected.
            Add("7100099999", "远", "远银行");
            Add("7100012345", "近", "近银行");
            Assert.Equal("近银行", BankAccountSearchManager.GetPublicAccountBankByPublicAccount(" 7100012340 "));
            Assert.Equal("", BankAccountSearchManager.GetPublicAccountBankByPublicAccount(" 7100 "));
        }

        [Fact]
        public void SearchByWildcardListContainsAndName()
        {
            int a = Add("8200011111", "甲公司", "银行");
            int b = Add("8200022222", "乙公司", "银行");
            int c = Add("8300033333", "甲公司", "银行");
            // The expected rules: a trailing * matches a prefix, a comma-separated list matches
            // the listed numbers, plain digits match anywhere in the account, and a name narrows
            // the result to names containing it.
            Assert.Equal(new[] { a, b }, Ids(BankAccountSearchManager.GetBankAccount("82000*", "")));
            Assert.Equal(new[] { a, c }, Ids(BankAccountSearchManager.GetBankAccount("8200011111,8300033333", "")));
            Assert.Equal(new[] { b }, Ids(BankAccountSearchManager.GetBankAccount("0022222", "")));
            Assert.Equal(new[] { a }, Ids(BankAccountSearchManager.GetBankAccount("82000*", "甲")));
        }

        [Fact]
        public void ExactAccountMatchesOnlyThatAccount()
        {
            int id = Add("9400055555", "丙", "银行");
            Add("9400055555001", "丁", "银行");
            // 9400055555001 begins with the searched number but must not be returned; a null
            // number is expected to give an empty table rather than throw.
            Assert.Equal(new[] { id }, Ids(BankAccountSearchManager.GetBankAccountByBankAccountNumber("9400055555")));
            Assert.Empty(Ids(BankAccountSearchManager.GetBankAccountByBankAccountNumber(null)));
        }

        [Fact]
        public void AddReturnsTheNewIdStampsTheUserAndClearsTheCache()
        {
            int first = Add("4500010001", "戊", "银行");
            // A non-null cache lets the assertion below show that Add cleared it.
            BaseInfo.BankAccountNameTable = new DataTable();
            int second = Add("4500010002", "己", "银行");
            Assert.Equal(first + 1, second);
            Assert.Null(BaseInfo.BankAccountNameTable);
            MultiDataANalysis_Model.AccountList model = BankAccountSearchManager.GetModelById(second.ToString());
            // AddUser and AddCompany are expected to hold the signed-in user's Id and DepartmentId
            // as text, with AccountType 0 and AddType 1.
            Assert.Equal(("4500010002", 7, "7", "3", 0, 1), (model.Account, model.UserId, model.AddUser, model.AddCompany, model.AccountType, model.AddType));
        }

        [Fact]
        public void EditChangesAnExistingRowOnly()
        {
            int id = Add("5600012345", "庚", "银行");
            BaseInfo.BankAccountNameTable = new DataTable();
            Assert.True(BankAccountSearchManager.EditBankAccount("5600054321", "辛", "", "会计", "上海市", "农业银行", "上海", "", id));
            Assert.Null(BaseInfo.BankAccountNameTable);
            MultiDataANalysis_Model.AccountList model = BankAccountSearchManager.GetModelById(id.ToString());
            Assert.Equal(("5600054321", "辛", "会计", "农业银行"), (model.Account, model.Name, model.Position, model.Spare1));
            Assert.False(BankAccountSearchManager.EditBankAccount("5600054321", "辛", "", "", "", "", "", "", int.MaxValue));
        }

        [Fact]
        public void ModelByIdHasEveryColumn()
        {
            int id = BankAccountSearchManager.AddBankAccount("6700012345", "张三", "110101199001011234", "经理", "北京市朝阳区", "工商银行", "北京", "13800000000");
            MultiDataANalysis_Model.AccountList m = BankAccountSearchManager.GetModelById(id.ToString());
            Assert.Equal((id, 7, "6700012345", "张三", "110101199001011234", 0, "经理", "北京市朝阳区", "7", "3", 1, "", "工商银行", "北京", "13800000000"),
                (m.Id, m.UserId, m.Account, m.Name, m.IDNumber, m.AccountType, m.Position, m.Address, m.AddUser, m.AddCompany, m.AddType, m.Remark, m.Spare1, m.Spare2, m.Spare3));
            Assert.True(DateTime.Now - DateTime.Parse(m.Addtime) < TimeSpan.FromMinutes(1));
            Assert.Null(BankAccountSearchManager.GetModelById(int.MaxValue.ToString()));
            Assert.Null(BankAccountSearchManager.DataRowToModel(null).Account);
        }

        [Fact]
        public void OnlyAccountType0RowsWithASpare1AreFound()
        {
            int other = Add("9500012345", "壬", "私人银行");
            // The row is switched to AccountType 1 with plain SQL through the helper.
            GlobGetDBStr.ExcuteSQL("update AccountList set AccountType=1 where Id=@Id", new[] { new SqlParameter("@Id", other) });
            int noBank = Add("9600012345", "癸", "");
            Assert.Equal("", BankAccountSearchManager.GetPublicAccountBankByPublicAccount("9500012345"));
            Assert.Equal("", BankAccountSearchManager.GetPublicAccountBankByPublicAccount("9600012345"));
            // A blank account and a null name are expected to list rows with AccountType 0 even
            // when Spare1 is empty, but not the AccountType 1 row.
            int[] all = Ids(BankAccountSearchManager.GetBankAccount(" ", null));
            Assert.Contains(noBank, all);
            Assert.DoesNotContain(other, all);
        }
    }
}
