using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    class AutoInitialize
    {
        // All code within a module initializer must:
        // 1. Be in the same assembly as the module initializer
        // 2. Be accessible as internal or public; a private or protected module initializer method will not be called.
        // 3. Be static.
        // 4. Take no parameters.
        // 5. Return void.
        // 6. Not be generic.
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            // Runs once when the assembly loads, before any other code in it, so the runtime is
            // available before the first XAML type is created.
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    /// <summary>
    /// The runtime's export that loading it needs; the SDK's own copy of these classes is turned
    /// off in PCList.csproj, so this one is declared here.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }

    /// <summary>
    /// Separate class in another namespace; the module initializer above reaches it only through
    /// this internal call.
    /// </summary>
    class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // For WindowsAppRuntime Bootstrap APIs when instancing XAML types:
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

            // Initialize the Bootstrap DLL.
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
