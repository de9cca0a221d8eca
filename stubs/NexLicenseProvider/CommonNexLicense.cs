// Stand-in for Omron.Alranor.Modules.NexLicenseProvider.CommonNexLicense (not in the repo):
// a licence that is never granted. Its event log entry goes to the system's event log (a no-op
// on Mono under Linux) and its notice is one line on the standard error, never a dialog.
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Omron.Alranor.Modules.NexLicenseProvider
{
    /// <summary>A refused licence of one licensed type.</summary>
    public class CommonNexLicense : License
    {
        private readonly Type mType;

        public CommonNexLicense(Type type)
        {
            mType = type;
        }

        /// <summary>Always false: no licence is granted.</summary>
        public bool IsLicensed
        {
            get { return false; }
        }

        /// <summary>What the licence is, for the logs.</summary>
        public string License
        {
            get { return NoticeText(mType); }
        }

        /// <summary>No key is made: empty.</summary>
        public override string LicenseKey
        {
            get { return string.Empty; }
        }

        /// <summary>Writes the refusal to the event log.</summary>
        public void WriteEvenLog()
        {
            WriteNoLicenseEvenLog(mType);
        }

        /// <summary>Shows the refusal notice (a line on the standard error).</summary>
        public void ShowLicense()
        {
            ShowNoLicenseWarning(mType);
        }

        public static void WriteNoLicenseEvenLog(Type type)
        {
            try
            {
                EventLog.WriteEntry("Application", NoticeText(type), EventLogEntryType.Warning);
            }
            catch (Exception)
            {
                // no event log on this system
            }
        }

        public static void ShowNoLicenseWarning(Type type)
        {
            Console.Error.WriteLine(NoticeText(type));
        }

        public override void Dispose()
        {
        }

        private static string NoticeText(Type type)
        {
            return string.Format("License notice: {0} is not licensed (no licence is granted by this licence provider).",
                type == null ? "(unknown)" : type.FullName);
        }
    }
}
