// Stand-in for the Windows Runtime's package identity and application core (Windows.ApplicationModel: Package,
// PackageId, PackageVersion; Windows.ApplicationModel.Core: CoreApplication), written for this project: no
// Windows runtime exists on Linux. Only what the project calls. The installed location is the program's output
// folder; the version comes from the Package.appxmanifest shipped there.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        internal PackageId()
        {
        }

        // <Identity Version="2.2.1.0" .../> of the shipped Package.appxmanifest
        public PackageVersion Version
        {
            get
            {
                string manifest = Path.Combine(StandIn.Paths.InstalledFolder, "Package.appxmanifest");
                XElement identity = XDocument.Load(manifest).Descendants().First(element => element.Name.LocalName == "Identity");
                ushort[] parts = ((string)identity.Attribute("Version")).Split('.').Select(part => ushort.Parse(part, CultureInfo.InvariantCulture)).ToArray();
                return new PackageVersion { Major = parts[0], Minor = parts[1], Build = parts[2], Revision = parts[3] };
            }
        }
    }

    public sealed class Package
    {
        private static Package current;

        private Package()
        {
        }

        public static Package Current => current ??= new Package();

        public PackageId Id { get; } = new PackageId();

        public StorageFolder InstalledLocation => StandIn.Paths.ExistingFolder(StandIn.Paths.InstalledFolder);
    }
}

namespace Windows.ApplicationModel.Core
{
    public enum AppRestartFailureReason { RestartPending = 0, NotInForeground = 1, Other = 3 }

    public static class CoreApplication
    {
        // The stand-in cannot restart the program
        public static IAsyncOperation<AppRestartFailureReason> RequestRestartAsync(string launchArguments)
        {
            return StandIn.Async.Operation(() => AppRestartFailureReason.Other);
        }
    }
}
