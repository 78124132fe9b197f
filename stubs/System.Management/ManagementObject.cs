// Stand-in for WMI (System.Management): Windows' management service and share list are not on
// this host. It serves the class Win32_Share keyed by Name and its method Delete. The shares are
// files in the folder named by the environment variable WMI_SHARES: the file's name is the share's
// name, its content the shared folder's path. See the README.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A WMI object named by its object path, such as Win32_Share.Name='X'.
    /// </summary>
    public class ManagementObject : ManagementBaseObject, IDisposable
    {
        private static readonly Regex SharePath = new Regex(@"^Win32_Share\.Name='(.*)'$", RegexOptions.IgnoreCase);
        private readonly string path;

        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
            : base(new Dictionary<string, object>())
        {
            path = pathString;
        }

        /// <summary>
        /// Win32_Share.Delete removes the share and returns ReturnValue 0; a share that is not
        /// there throws "Not found", as WMI does for a missing instance.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            Match share = SharePath.Match(path);
            if (!share.Success)
                throw new ManagementException("Invalid class");
            if (!string.Equals(methodName, "Delete", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Method not found");
            string folder = Environment.GetEnvironmentVariable("WMI_SHARES");
            string file = folder == null ? null : Path.Combine(folder, share.Groups[1].Value);
            if (file == null || !File.Exists(file))
                throw new ManagementException("Not found");
            File.Delete(file);
            return new ManagementBaseObject(new Dictionary<string, object> { { "ReturnValue", 0u } });
        }

        public void Dispose()
        {
        }
    }

    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }
}
