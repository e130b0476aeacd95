/*
 * Loads dependency assemblies that are embedded as resources in this executable whenever the
 * runtime fails to resolve them itself. The handler maps the requested assembly to a resource name
 * and loads that resource's bytes. If there is no matching resource it returns null, so resolution
 * fails as it normally would.
 */
using System;
using System.IO;
using System.Reflection;

namespace Garranix.Tools
{
    class ModuleInitializer
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Run()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            
            string ns = typeof(ModuleInitializer).Namespace;
            string resourceName = ns + ".Resources." + new AssemblyName(args.Name).Name + ".dll";
            
            return LoadAssemblyFromResource(resourceName);
        }

        private static Assembly LoadAssemblyFromResource(string sResourceName)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName))
            {
                if (s == null)
                {
                    return null;
                }

                byte[] assemblyData = new byte[s.Length];
                s.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
