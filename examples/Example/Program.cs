/*
 * Runs the bank-account library once against the database whose connection string is the first
 * argument. With user 7 of department 3 signed in, it adds two accounts and edits the second,
 * printing the added ids and the edit's result. It then prints a company lookup, a wildcard
 * search, an exact-number row count and the first account's model.
 */
using System;
using System.Data;
using BankAccount_Search_BLL;
using DBHelperComm;

// The connection string comes as the argument; the user is set as a calling program does after sign-in.
GlobGetDBStr.ConnectionString = args[0];
// The tests expect this user's Id and DepartmentId to be stored on added rows.
BaseInfo.LoginUserModel = new LoginUser { Id = 7, DepartmentId = 3 };

int first = BankAccountSearchManager.AddBankAccount("6222001234567", "张三", "110101199001011234", "经理", "北京市", "工商银行", "北京", "13800000000");
int second = BankAccountSearchManager.AddBankAccount("6222001234599", "李四", "", "", "", "建设银行", "上海", "");
Console.WriteLine($"added {first} and {second}; edit of {second}: "
    + BankAccountSearchManager.EditBankAccount("6222001234599", "李四", "", "会计", "上海市", "农业银行", "上海", "", second));

Console.WriteLine("1 company of 6222001234560: " + BankAccountSearchManager.GetPublicAccountBankByPublicAccount("6222001234560"));
foreach (DataRow row in BankAccountSearchManager.GetBankAccount("6222*", "").Tables[0].Rows)
    Console.WriteLine($"2 found {row["Id"]} {row["Account"]} {row["Name"]} {row["Spare1"]}");
Console.WriteLine("3 rows for 6222001234567: " + BankAccountSearchManager.GetBankAccountByBankAccountNumber("6222001234567").Tables[0].Rows.Count);
var model = BankAccountSearchManager.GetModelById(first.ToString());
Console.WriteLine($"6 model {model.Id}: {model.Account} {model.Name} {model.Position} {model.Spare1} added by {model.AddUser} at {model.Addtime}");
