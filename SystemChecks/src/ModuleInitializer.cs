/*
 * Registers, as soon as the module loads, a handler that the runtime calls when it cannot find an
 * assembly. The handler turns the requested assembly's simple name into a resource name (this
 * class's namespace + ".Resources." + name + ".dll") and loads that assembly from the bytes of the
 * embedded resource, so dependencies can ship inside the executable.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using Garranix.Classes;

namespace Garranix.Tools
{
    internal class ModuleInitializer
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Run()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        // Load assemblies from resources.
        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The name of the DLL
            var resourceName = typeof(ModuleInitializer).Namespace + ".Resources." + new AssemblyName(args.Name).Name + ".dll";

            // Load the DLL from the selected location
            return LoadAssemblyFromResource(resourceName);
        }

        // Load the assembly from resources
        private static Assembly LoadAssemblyFromResource(string resourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // Returning null when no resource has that name lets the runtime report its usual
                // load failure for the assembly.
                if (stream == null)
                    return null;
                var buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                return Assembly.Load(buffer);

            }
        }
    }
}
