using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Unshared
{
    /// <summary>
    /// Console program run when the add-in is removed: deletes the add-in folder's network share,
    /// then deletes the trusted catalog entry from the registry hive of the user at the console.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The type of information contained in the token
        /// </summary>
        private enum TokenInformationClass
        {
            /// <summary>
            /// Must match the native TOKEN_INFORMATION_CLASS value for TokenUser, because it is
            /// passed straight to GetTokenInformation.
            /// </summary>
            TokenUser = 1,
        }

        /// <summary>
        /// Struct to marshal the call to GetTokenInformation in to
        /// </summary>
        private struct TokenUser
        {
            /// <summary>
            /// The user's SID, the first member of TOKEN_USER. Points into the buffer
            /// GetTokenInformation filled, so it is only valid until that buffer is freed.
            /// </summary>
            public IntPtr Sid;
        }

        /// <summary>
        /// Advapi32
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int ReturnLength);

        /// <summary>
        /// Kernel 32
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// WTSApi32
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(UInt32 sessionId, out IntPtr Token);

        /// <summary>
        /// Kernel 32
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// For convertingsid to string
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool ConvertSidToStringSid(IntPtr sid, [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref String pStringSid);
        /// <summary>
        /// The share is removed first; the registry step runs whether or not that succeeds.
        /// </summary>
        static void Main(string[] args)
        { 
            string installPath = "C:\\Program Files\\RENROLIA\\RENROLIA For Excel\\";
            string folderPath = Path.Combine(installPath, "RenroLia");
            // Any failure here, including a share that no longer exists, is reported as already
            // unshared so cleanup can continue.
            try
            {
             UnshareFolder(folderPath,"RenroLia", "This is a share folder.");
            }
             catch(Exception ex)
            {
                Console.WriteLine("Directory already Unshared");
            }
            DeleteRegistryKey();
        }
        static void UnshareFolder(string folderPath, string shareName, string description)
        {
            Unshare(shareName);
        }
        public static void Unshare(string ShareName)
        {
            int error = DeleteShare(ShareName);
            if (error != 0)
                throw new InvalidOperationException("Win32_Share.Delete returned " + error);
        }
        static int DeleteShare(string shareName)
        {
            // The share name is placed inside quotes in the WMI object path, so it is looked up by
            // its exact name.
            using (ManagementObject share = new ManagementObject("root\\cimv2", "Win32_Share.Name='" + shareName + "'", null))
            {
                    ManagementBaseObject outParams = share.InvokeMethod("delete", null, null);
                    // Win32_Share.Delete reports its status as a uint, where 0 means success; the
                    // status is not thrown, so callers must check it.
                    return (int)(uint)outParams.Properties["ReturnValue"].Value;
            }
        }
        public static void DeleteRegistryEngine()
        {
            try
            {
                Console.WriteLine("e");
                Console.ReadLine();
                RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\WEF\TrustedCatalogs\{49E019E6-1CA4-4C78-8038-273484A15CBC}", true);
                Console.WriteLine("2e");
                Console.WriteLine(rkey);
                Console.WriteLine(Microsoft.Win32.Registry.CurrentUser);
                Console.ReadLine();
                rkey.DeleteSubKeyTree(GetLoggedOnUserSID() + @"\Software\Microsoft\Office\16.0\WEF\TrustedCatalogs\{49E019E6-1CA4-4C78-8038-273484A15CBC}");
                Console.WriteLine("2222");
                Console.ReadLine();
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(GetLoggedOnUserSID() + @"\Software\Microsoft\Office\16.0\WEF\TrustedCatalogs\{49E019E6-1CA4-4C78-8038-273484A15CBC}", true);
                Console.WriteLine("1e");
                   Microsoft.Win32.Registry.CurrentUser.Close();
                rkey.Close();
                Console.WriteLine(Microsoft.Win32.Registry.CurrentUser);
                Console.ReadLine();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.ReadLine();
            }
        }
        /// <summary>
        /// Works under HKEY_USERS with the console user's SID rather than through
        /// HKEY_CURRENT_USER, because this process may run under a different account from the user
        /// whose entry must go.
        /// </summary>
        public static void DeleteRegistryKey()
        {
            try
            {
                string sid = GetLoggedOnUserSID();
                RegistryKey rkey = Microsoft.Win32.Registry.Users.OpenSubKey(sid);
                Console.WriteLine(rkey);
                RegistryKey officekey = rkey.OpenSubKey(@"Software\Microsoft\Office\16.0", true);
                Console.WriteLine(officekey);
                if (officekey != null)
                {
                    RegistryKey WEF = officekey.OpenSubKey("WEF");
                    Console.WriteLine(WEF);
                    try
                    {
                        if (WEF != null)
                        {
                            RegistryKey TrustedCatalogs = WEF.OpenSubKey(@"TrustedCatalogs", true);
                            // Each File.WriteAllText overwrites Log.txt, so only the last write is
                            // kept.
                            File.WriteAllText("C:\\Program Files\\RENROLIA\\RENROLIA For Excel\\RenroLia\\Log.txt", TrustedCatalogs == null ? "" : TrustedCatalogs.ToString());
                            if (TrustedCatalogs != null)
                            {
                                Console.WriteLine("before deleting");
                                string logtext = sid + @"\Software\Microsoft\Office\16.0\WEF\TrustedCatalogs\{49E019E6-1CA4-4C78-8038-273484A15CBC}";
                                File.WriteAllText("C:\\Program Files\\RENROLIA\\RENROLIA For Excel\\RenroLia\\Log.txt", logtext);
                                // DeleteSubKeyTree throws if the key is missing; the inner catch
                                // absorbs that so the remaining cleanup still runs.
                                Microsoft.Win32.Registry.Users.DeleteSubKeyTree(logtext);
                                Console.WriteLine("After deleting");
                                File.WriteAllText("C:\\Program Files\\RENROLIA\\RENROLIA For Excel\\RenroLia\\Log.txt", logtext);
                                TrustedCatalogs.Close();
                            }
                           
                            WEF.Close();
                            Console.WriteLine("Deleted");
                          
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("");
                    }
                }
                rkey.Close();
                officekey.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("");
            }
        }
        /// <summary>
        /// Returns the string SID (for example "S-1-5-21-...") of the user in the token of the
        /// user logged on at the physical console.
        /// </summary>
        static string GetLoggedOnUserSID()
        {
            IntPtr TokenInformation;
            Int32 ReturnLength;
            //Get the handle to the user token of the logged in user
            IntPtr token;
            // The token is taken from the active console session, not from this process, so the
            // SID belongs to the interactive user.
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token))
                throw new System.ComponentModel.Win32Exception();
            TokenUser tokenUser;
            //Pass a null pointer to find out the space need to be allocate for the SID
            GetTokenInformation(token, TokenInformationClass.TokenUser, IntPtr.Zero, 0, out ReturnLength);
            //Allocate the space
            TokenInformation = Marshal.AllocHGlobal(ReturnLength);
            //Pass the pointer to the space allocated
            GetTokenInformation(token, TokenInformationClass.TokenUser, TokenInformation, ReturnLength, out ReturnLength);
            CloseHandle(token);
            tokenUser = (TokenUser)Marshal.PtrToStructure(TokenInformation, typeof(TokenUser));
            string stringsid = "";
            // The SID is converted to a string before the buffer is freed, because
            // tokenUser.Sid points into that buffer.
            ConvertSidToStringSid(tokenUser.Sid, ref stringsid);
            Marshal.FreeHGlobal(TokenInformation);
            return stringsid;
        }
    }
}
