// Stand-in for the Welririx framework (the host): its users and roles, as the applet calls them.
namespace Welririx.Core.AccessControl
{
    using System.Collections;

    public interface IAccessUser
    {
        int UserKey { get; set; }
        string UserName { get; set; }
        string WindowsName { get; set; }
        bool RoleAdministrator { get; }
        void Clear();
        Result LoadByID();
        Result LoadByKey();
        Result LoadByNTUserName(string windowsName);
        Result AddAccessUser();
        Result Update();
        Result SetPassword(string password);
        Result ValidatePasswordComplexity(string password);
        Result BeginTransaction(string name);
        Result CommitTransaction(string name);
        Result RollBackTransaction(string name = null);
    }

    public interface IAccessRole
    {
        int RoleKey { get; set; }
        string RoleName { get; }
        void Clear();
        Result Load();
        Result LoadByKey();
    }

    public interface IRoleUser
    {
        IAccessUser User { get; set; }
        IAccessRole Role { get; set; }
        void Clear();
        Result Load();
        Result AddRoleUser();
    }

    public interface ISubRole
    {
        IAccessRole Role { get; }
    }

    public interface ISubRoleCollection : IEnumerable
    {
        int RoleParent { get; set; }
        int Count { get; }
        Result Load();
    }
}
