using System;
using System.Reflection;

namespace Garranix.Tools
{
	/// <summary>
	///     Used to initialize references to bundled referenced assemblies that are contained as resources in this assembly
	/// </summary>
    internal class ModuleInitializer
    {
        /// <summary>
        /// Hooks the resolver so references missing from disk are loaded from embedded resources;
        /// must run before any such reference is first used.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Run() {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string sNamespc = typeof(ModuleInitializer).Namespace;

            // Resource name is this namespace plus ".Resources." plus the simple assembly name, so
            // version and culture in the request are ignored.
            var sResourceName = sNamespc + ".Resources." + new AssemblyName(args.Name).Name + ".dll";
            return LoadAssemblyFromResource(sResourceName);
        }

        /// <summary>
        ///     Loads the assembly from the resource
        /// </summary>
        /// <param name="sResourceName">Name of the resource</param>
        /// <returns>Assembly</returns>
		private static Assembly LoadAssemblyFromResource(string sResourceName)
		{
			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName))
			{
				// Returning null lets the runtime report the load failure as usual.
				if (stream == null)
					return null;

				var assemblyData = new Byte[stream.Length];
				stream.Read(assemblyData, 0, assemblyData.Length);

				return Assembly.Load(assemblyData);
			}
		}

    }
}
