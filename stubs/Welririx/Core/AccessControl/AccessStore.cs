// Stand-in for the Welririx framework (the host): its users-and-roles store, a data file kept in memory.
namespace Welririx.Core.AccessControl
{
    using System;
    using System.Data;

    /// <summary>
    /// Users, roles (each under its parent role, the top level under 999) and the roles each user
    /// holds. Writes are accepted at once, or at the commit of an open transaction, and logged.
    /// </summary>
    public static class AccessStore
    {
        public static readonly DataSet Data = new DataSet("AccessStore");
        private static bool inTransaction;

        static AccessStore()
        {
            var users = Data.Tables.Add("User");
            users.Columns.Add("UserKey", typeof(int));
            users.Columns.Add("UserName", typeof(string));
            users.Columns.Add("WindowsName", typeof(string));
            users.Columns.Add("RoleAdministrator", typeof(bool));
            users.Columns.Add("Password", typeof(string));
            var roles = Data.Tables.Add("Role");
            roles.Columns.Add("RoleKey", typeof(int));
            roles.Columns.Add("RoleName", typeof(string));
            roles.Columns.Add("RoleParent", typeof(int));
            var roleUsers = Data.Tables.Add("RoleUser");
            roleUsers.Columns.Add("RoleKey", typeof(int));
            roleUsers.Columns.Add("UserKey", typeof(int));
        }

        public static void Load(string path)
        {
            Data.Clear();
            Data.ReadXml(path, XmlReadMode.IgnoreSchema);
            Data.AcceptChanges();
            inTransaction = false;
        }

        /// <summary>
        /// The first row of the table whose column holds the value; strings are compared without
        /// case, and an empty value finds nothing.
        /// </summary>
        internal static DataRow Find(string table, string column, object value)
        {
            if (value == null || value.Equals("")) return null;
            var text = value as string;
            foreach (DataRow row in Data.Tables[table].Rows)
            {
                if (text != null ? string.Equals(row[column] as string, text, StringComparison.OrdinalIgnoreCase) : value.Equals(row[column]))
                {
                    return row;
                }
            }
            return null;
        }

        internal static int NextKey(string table, string column)
        {
            var max = Data.Tables[table].Compute("MAX(" + column + ")", "");
            return max is DBNull ? 1 : (int)max + 1;
        }

        internal static Result Written(string message)
        {
            ServerApplication.LogEntry("AccessStore", ResultSeverity.Information, 0, message);
            if (!inTransaction) Data.AcceptChanges();
            return Result.Success;
        }

        internal static Result Begin()
        {
            inTransaction = true;
            return Result.Success;
        }

        internal static Result End(bool commit)
        {
            if (commit) Data.AcceptChanges(); else Data.RejectChanges();
            inTransaction = false;
            ServerApplication.LogEntry("AccessStore", ResultSeverity.Information, 0, commit ? "Committed" : "Rolled back");
            return Result.Success;
        }
    }
}
