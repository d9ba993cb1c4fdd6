// Stand-in for the Welririx framework (the host): the server's log, strings, components and settings.
namespace Welririx.Core
{
    using System;
    using System.Collections;
    using System.Resources;
    using Welririx.Core.AccessControl;

    public static class ServerApplication
    {
        /// <summary>The host's settings.</summary>
        public static readonly SystemConfiguration SysConfig = new SystemConfiguration();

        public static readonly LocalStrings Strings = new LocalStrings();

        /// <summary>The entries logged since the host last cleared it.</summary>
        public static readonly ArrayList Log = new ArrayList();

        public static void LogEntry(string source, ResultSeverity severity, long code, string message)
        {
            Log.Add(string.Format("[{0}] {1} {2}: {3}", source, severity, code, message));
        }

        public static void LogEntry(string source, Result result)
        {
            LogEntry(source, result.Severity, result.Code, result.Exception == null ? result.Description
                : result.Description + " (" + result.Exception.Message + ")");
        }

        /// <summary>
        /// Creates a framework component by its full type name, for the given user.
        /// </summary>
        public static object NewComponent(string typeName, IAccessUser user)
        {
            return Activator.CreateInstance(FindType(typeName));
        }

        internal static Type FindType(string typeName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(typeName);
                if (type != null) return type;
            }
            throw new TypeLoadException("Unknown type " + typeName);
        }
    }

    public class SystemConfiguration
    {
        public string NetworkAccessDomain { get; set; }
        public string NetworkAccessUser { get; set; }
        public string NetworkAccessPassword { get; set; }
    }

    /// <summary>
    /// The strings of an applet, embedded in its assembly under its type's name. A missing key
    /// stands for itself.
    /// </summary>
    public class LocalStrings
    {
        public string LoadLocalString(string key, object owner, params object[] args)
        {
            var text = new ResourceManager(owner.GetType()).GetString(key) ?? key;
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }

    /// <summary>
    /// Stand-in for the Windows logon of the network-access account, which is not rebuilt: the
    /// logon succeeds when an account name is configured and fails when it is empty.
    /// </summary>
    public static class Impersonation
    {
        public static Result LogonAsUser(string domain, string user, string password)
        {
            if (string.IsNullOrEmpty(user))
            {
                return new Result("Impersonation", -1, ResultSeverity.Warning, "No network access account is configured");
            }
            return Result.Success;
        }

        public static Result RevertBackToSelf()
        {
            return Result.Success;
        }
    }
}
