// Stand-in for the namespaces of the Windows Runtime (and of its .NET projection: System.Runtime.InteropServices.
// WindowsRuntime) that the project's sources name in a using directive but whose types the project does not
// call, written for this project: no Windows runtime exists on Linux. Each gets one empty class so that the
// namespace exists.

namespace Windows.ApplicationModel.AppService
{
    /// <summary>
    /// Each namespace in this stub holds only an empty internal class and none of the Windows
    /// Runtime's types, so any use of a real type from these namespaces fails to compile.
    /// </summary>
    internal static class StandInNamespace
    {
    }
}

namespace Windows.ApplicationModel.Resources
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Devices.Enumeration
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Devices.SerialCommunication
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Globalization.DateTimeFormatting
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Graphics.Capture
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Graphics.DirectX.Direct3D11
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Graphics.Display
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Graphics.Imaging
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Graphics.Printing
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Media
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Security.Cryptography
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Security.Cryptography.Core
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Storage.BulkAccess
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Storage.Compression
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Storage.Provider
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.Storage.Search
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.System
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.System.Threading
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.UI.StartScreen
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.UI.ViewManagement
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.UI.Xaml.Documents
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.UI.Xaml.Media.Animation
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    internal static class StandInNamespace
    {
    }
}

namespace Windows.UI.Xaml.Shapes
{
    internal static class StandInNamespace
    {
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>
    /// The .NET projection's members of this namespace, such as the AsBuffer extensions and
    /// AsyncInfo.Run, are absent in this stub.
    /// </summary>
    internal static class StandInNamespace
    {
    }
}
