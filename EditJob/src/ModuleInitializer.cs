/*
 * Lets the program load assemblies that are embedded as resources inside it. Run hooks
 * AssemblyResolve when the module loads. The handler builds a resource name from the requested
 * simple name and tries a .dll variant, then an .exe variant. LoadAssemblyFromResource reads the
 * whole resource stream into a byte array and loads the assembly from those bytes.
 */
using System;
using System.IO;
using System.Reflection;

namespace Garranix.Tools
{
    internal class ModuleInitializer
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Run()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string resourceNamespace = typeof(ModuleInitializer).Namespace;
            // For a request named Foo in this namespace, the resource looked up is
            // "Garranix.Tools.Resources.Foo.dll", then the same name with ".exe".
            string resource = resourceNamespace + ".Resources." + new AssemblyName(args.Name).Name + ".dll";

            Assembly ass = LoadAssemblyFromResource(resource);
            if (ass == null)
            {
                // Reached only when no .dll resource matched. A null from both lookups tells the
                // runtime that this handler cannot supply the assembly.
                resource = resourceNamespace + ".Resources." + new AssemblyName(args.Name).Name + ".exe";
                ass = LoadAssemblyFromResource(resource);
            }

            return ass;
        }

        private static Assembly LoadAssemblyFromResource(string sResourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName))
            {
                // library not included in dll resources
                if(stream == null)
                {
                    // Null here lets the caller fall through to its next candidate name.
                    return null;
                }
                Byte[] assemblyData = new Byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
