using System.Runtime.CompilerServices;

using Syrofen.Support.Support;

namespace Syrofen.DataIntegration.Water.Resources
{
    internal static class SyrofenStringsRegistration
    {
        /// <summary>
        /// Hands the plug-in's strings to the framework's TextManager when the assembly loads,
        /// before any of its code looks one up.
        /// </summary>
#pragma warning disable CA2255 // a plug-in library has no entry point of its own to register from
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
        {
            TextManager.Current.RegisterResourceManager(SyrofenStrings.ResourceManager);
        }
    }
}
