// Stand-in for Omron.Alranor.Modules.NexLicenseProvider.MwNexLicenseProvider, the licence
// provider the messaging connections name in [LicenseProvider]. The real one is not in the repo.
// This one ALWAYS refuses: it hands back a licence that is not licensed, makes no key and reads none.
using System;
using System.ComponentModel;

namespace Omron.Alranor.Modules.NexLicenseProvider
{
    /// <summary>Licence provider stand-in: every licence it gives is refused (IsLicensed false).</summary>
    public class MwNexLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return new CommonNexLicense(type);
        }
    }
}
