/*
 * Hooks the current AppDomain's assembly-resolve event when the module loads, so assemblies the
 * runtime cannot find are loaded from resources embedded in this assembly. The resolver builds a
 * resource name from this class's namespace and the requested simple name, and returns null when
 * no such resource exists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Garranix.Tools
{
    internal class ModuleInitializer
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Run()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        #region Private Methods

        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string ns = typeof(ModuleInitializer).Namespace;
            string resourceName = ns + ".Resources." + new AssemblyName(args.Name).Name + ".dll";
            return LoadAssemblyFromResource(resourceName);
        }

        private static Assembly LoadAssemblyFromResource(string sResourceName)
        {
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName))
            {
                if (resource == null)
                {
                    // Returning null lets the runtime go on and report its usual load failure.
                    return null;
                }

                byte[] assemblyData = new byte[resource.Length];
                resource.Read(assemblyData, 0, assemblyData.Length);

                return Assembly.Load(assemblyData);
            }
        }

        #endregion
    }
}
