using System;
using System.IO;
using System.Security.Principal;

namespace NSWCF3.Evtelin.Agent.Data
{
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    public sealed class WindowsRelated
    {
        /// <summary>
        /// The machine's SID: on Windows the domain part of the local Administrator account's SID;
        /// elsewhere there is no SID, and the machine id the system keeps stands in for it.
        /// </summary>
        public static string getComputerSID()
        {
            // Trim drops the file's trailing newline so that the returned ID holds only the
            // machine id.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return File.ReadAllText("/etc/machine-id").Trim();
            // Translate throws IdentityNotMappedException when the machine has no account named
            // Administrator, for example after that account was renamed.
            var admin = (SecurityIdentifier)new NTAccount(Environment.MachineName, "Administrator").Translate(typeof(SecurityIdentifier));
            return admin.AccountDomainSid.ToString();
        }
    }
}
