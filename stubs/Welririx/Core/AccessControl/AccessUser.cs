// Stand-in for the Welririx framework (the host): an application user of the users-and-roles store.
namespace Welririx.Core.AccessControl
{
    using System;
    using System.Data;
    using System.Linq;

    public class AccessUser : IAccessUser
    {
        public int UserKey { get; set; }
        public string UserName { get; set; }
        public string WindowsName { get; set; }
        public bool RoleAdministrator { get; private set; }

        public void Clear()
        {
            this.UserKey = 0;
            this.UserName = null;
            this.WindowsName = null;
            this.RoleAdministrator = false;
        }

        /// <summary>Finds the user by its name.</summary>
        public Result LoadByID()
        {
            return this.Load(AccessStore.Find("User", "UserName", this.UserName));
        }

        public Result LoadByKey()
        {
            return this.Load(AccessStore.Find("User", "UserKey", this.UserKey));
        }

        public Result LoadByNTUserName(string windowsName)
        {
            return this.Load(AccessStore.Find("User", "WindowsName", windowsName));
        }

        private Result Load(DataRow row)
        {
            if (row == null) return Result.NoDataFound;
            this.UserKey = (int)row["UserKey"];
            this.UserName = row["UserName"] as string;
            this.WindowsName = row["WindowsName"] as string;
            this.RoleAdministrator = row["RoleAdministrator"] as bool? ?? false;
            return Result.Success;
        }

        public Result AddAccessUser()
        {
            if (string.IsNullOrEmpty(this.UserName))
            {
                return new Result(this, -1, ResultSeverity.Error, "A user needs a name.");
            }
            if (AccessStore.Find("User", "UserName", this.UserName) != null)
            {
                return new Result(this, -1, ResultSeverity.Error, string.Format("The user {0} already exists.", this.UserName));
            }
            this.UserKey = AccessStore.NextKey("User", "UserKey");
            AccessStore.Data.Tables["User"].Rows.Add(this.UserKey, this.UserName, this.WindowsName, this.RoleAdministrator);
            return AccessStore.Written(string.Format("Added user {0} {1} ({2})", this.UserKey, this.UserName, this.WindowsName));
        }

        public Result Update()
        {
            var row = AccessStore.Find("User", "UserKey", this.UserKey);
            if (row == null) return Result.NoDataFound;
            row["UserName"] = this.UserName;
            row["WindowsName"] = this.WindowsName;
            return AccessStore.Written(string.Format("Updated user {0} {1} ({2})", this.UserKey, this.UserName, this.WindowsName));
        }

        public Result SetPassword(string password)
        {
            var row = AccessStore.Find("User", "UserKey", this.UserKey);
            if (row == null) return Result.NoDataFound;
            row["Password"] = password;
            return AccessStore.Written(string.Format("Set the password of user {0} {1}", this.UserKey, this.UserName));
        }

        /// <summary>
        /// At least 8 characters, upper and lower case, a character that is neither letter nor digit,
        /// and a digit.
        /// </summary>
        public Result ValidatePasswordComplexity(string password)
        {
            password = password ?? "";
            if (password.Length < 8) return new Result(this, 1177006, ResultSeverity.Error, "The password is too short.");
            if (!password.Any(char.IsUpper) || !password.Any(char.IsLower)) return new Result(this, 1177005, ResultSeverity.Error, "The password is not mixed case.");
            if (password.All(char.IsLetterOrDigit)) return new Result(this, 1177007, ResultSeverity.Error, "The password has no special character.");
            if (!password.Any(char.IsDigit)) return new Result(this, 1177008, ResultSeverity.Error, "The password has no digit.");
            return Result.Success;
        }

        public Result BeginTransaction(string name)
        {
            return AccessStore.Begin();
        }

        public Result CommitTransaction(string name)
        {
            return AccessStore.End(true);
        }

        public Result RollBackTransaction(string name = null)
        {
            return AccessStore.End(false);
        }
    }
}
