/*
 * Maps a check name to an ISystemCheck that wraps the matching CheckList property of an
 * ApplicationProfile, so callers can build checks from names alone.
 */
using Garranix.Tools.Checks;

namespace Garranix.Tools
{
    using Garranix.Classes;

    public static class SystemChecks
    {
        /// <summary>
        /// profile must be non-null for any known name, since its property is read at once.
        /// </summary>
        public static ISystemCheck GetSystemCheck(string sName, ApplicationProfile profile)
        {
            // Logged before the lookup, so unknown names also appear in the log.
            TheLog.WriteLine("Creating SystemCheck <{0}>", sName);

            // Names must match the case labels exactly, including case. A new check type needs a
            // new case here and a matching profile property whose element type implements ICheck,
            // as SystemCheck requires.
            switch (sName)
            {
                case "CustomExecutables":
                    {
                         // The profile's list is passed as is. If it is null, RunChecks and Title
                         // fail later, while Warning reports false.
                         return new Checks.SystemCheck<CustomExecutables>(profile.CustomExecutables);
                    }

                case "CompatibleOS":
                    {
                         return new Checks.SystemCheck<CompatibleOS>(profile.CompatibleOS);
                    }

                case "CompatibleSQL":
                    {
                        return new Checks.SystemCheck<CompatibleSQL>(profile.CompatibleSQL);
                    }

                case "RequiredSoftware":
                    {
                            return new Checks.SystemCheck<RequiredSoftware>(profile.RequiredSoftware);
                    }

                case "DotNetFrameWork":
                    {
                            return new Checks.SystemCheck<DotNetFrameWork>(profile.DotNetFrameWork);
                    }

                case "FreeSpaceNeeded":
                    {
                            return new Checks.SystemCheck<FreeSpaceNeeded>(profile.FreeSpaceNeeded);
                    }

                case "WindowsUpdates":
                    {
                            return new Checks.SystemCheck<WindowsUpdates>(profile.WindowsUpdates);
                    }

                case "RequiredLibraries":
                    {
                            return new Checks.SystemCheck<RequiredLibraries>(profile.RequiredLibraries);
                    }

                case "RequiredFiles":
                    {
                            return new Checks.SystemCheck<RequiredFiles>(profile.RequiredFiles);
                    }

                case "CompatibleHardware":
                    {
                            return new Checks.SystemCheck<CompatibleHardware>(profile.CompatibleHardware);
                    }
                case "WebsiteAvailable":
                {
                        return new Checks.SystemCheck<WebsiteAvailable>(profile.WebsiteAvailable);
                }
                case "DVDDrive":
                    {
                        return new Checks.SystemCheck<DVDDrive>(profile.DVDDrive);
                    }
                case "RequiredRegistryEntry":
                {
                    return new Checks.SystemCheck<RequiredRegistryEntry>(profile.RequiredRegistryEntry);
                }
                
            }


            // Any unrecognised name returns null (for example "DvdDrive" instead of "DVDDrive"),
            // so callers must check for it.
            return null;
        }


        



    }
}
