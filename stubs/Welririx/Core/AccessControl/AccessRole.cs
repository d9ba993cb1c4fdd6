// Stand-in for the Welririx framework (the host): the roles of the users-and-roles store.
namespace Welririx.Core.AccessControl
{
    using System.Collections;

    public class AccessRole : IAccessRole
    {
        public int RoleKey { get; set; }
        public string RoleName { get; private set; }

        public void Clear()
        {
            this.RoleKey = 0;
            this.RoleName = null;
        }

        public Result Load()
        {
            return this.LoadByKey();
        }

        public Result LoadByKey()
        {
            var row = AccessStore.Find("Role", "RoleKey", this.RoleKey);
            if (row == null) return Result.NoDataFound;
            this.RoleName = row["RoleName"] as string;
            return Result.Success;
        }
    }

    /// <summary>A role that a user holds.</summary>
    public class RoleUser : IRoleUser
    {
        public RoleUser()
        {
            this.Clear();
        }

        public IAccessUser User { get; set; }
        public IAccessRole Role { get; set; }

        public void Clear()
        {
            this.User = new AccessUser();
            this.Role = new AccessRole();
        }

        public Result Load()
        {
            foreach (System.Data.DataRow row in AccessStore.Data.Tables["RoleUser"].Rows)
            {
                if ((int)row["RoleKey"] == this.Role.RoleKey && (int)row["UserKey"] == this.User.UserKey) return Result.Success;
            }
            return Result.NoDataFound;
        }

        public Result AddRoleUser()
        {
            AccessStore.Data.Tables["RoleUser"].Rows.Add(this.Role.RoleKey, this.User.UserKey);
            return AccessStore.Written(string.Format("Gave role {0} {1} to user {2} {3}", this.Role.RoleKey, this.Role.RoleName, this.User.UserKey, this.User.UserName));
        }
    }

    public class SubRole : ISubRole
    {
        public IAccessRole Role { get; set; }
    }

    /// <summary>The roles directly under a parent role.</summary>
    public class SubRoleCollection : ISubRoleCollection
    {
        private readonly ArrayList subRoles = new ArrayList();

        public int RoleParent { get; set; }
        public int Count { get { return this.subRoles.Count; } }

        public Result Load()
        {
            this.subRoles.Clear();
            foreach (System.Data.DataRow row in AccessStore.Data.Tables["Role"].Rows)
            {
                if ((int)row["RoleParent"] == this.RoleParent)
                {
                    this.subRoles.Add(new SubRole { Role = new AccessRole { RoleKey = (int)row["RoleKey"] } });
                }
            }
            return Result.Success;
        }

        public IEnumerator GetEnumerator()
        {
            return this.subRoles.GetEnumerator();
        }
    }
}
