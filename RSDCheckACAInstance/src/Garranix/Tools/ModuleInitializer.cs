/*
 * Loads missing dependency assemblies from resources embedded in this executable: a module
 * initializer hooks the app domain's resolve event, which maps each request to a resource name and
 * loads its bytes.
 */
using System;
using System.IO;
using System.Reflection;

namespace Garranix.Tools
{
    class ModuleInitializer
    {
        /// <summary>
        /// Runs before any other code in this module, so the handler is registered before the first
        /// resolve request.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Run()
        {
            //Look for 'dependency' assemblies in this Exe
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The prefix comes from this class's namespace, so moving the class changes every
            // expected resource name.
            var ns = typeof(ModuleInitializer).Namespace;
            // The resource name must match the embedded file, e.g.
            // "Garranix.Tools.Resources.Foo.dll" for an assembly named Foo.
            var resourceName = ns + ".Resources." + new AssemblyName(args.Name).Name + ".dll";
            return LoadAssemblyFromResource(resourceName);
        }

        private static Assembly LoadAssemblyFromResource(string sResourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName))
            {
                // Returning null tells the runtime this handler cannot supply the assembly.
                if (stream == null) { return null; }
                byte[] ba = new Byte[stream.Length];
                stream.Read(ba, 0, ba.Length);
                return Assembly.Load(ba);
            }
        }
    }
}
