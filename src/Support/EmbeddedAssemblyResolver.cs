using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Support
{
	/// <summary>
	/// Resolves assemblies and resources embedded in this assembly.
	/// </summary>
	class EmbeddedAssemblyResolver
	{
		private static Assembly assemblyCache;

		#region Assembly attribute accessors

		internal static void RegisterResolvers()
		{			
			AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ResolveResource);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
		}

		#endregion

		#region Event handlers
		
		private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			// Resolves only names that start with the resource name built from this assembly, and
			// loads that assembly once from its own embedded stream, then answers with assemblyCache.
			Assembly resAssembly = Assembly.GetExecutingAssembly();
			string assemblyName = GetResourceAssemblyName(resAssembly);

			if (args.Name.StartsWith(assemblyName))
			{
				if (assemblyCache != null)
					return assemblyCache;
				Stream asmStm = resAssembly.GetManifestResourceStream(assemblyName);
				byte[] asmData = ResourceDecompressor.DecodeResource(asmStm);
				asmStm.Close();
				return assemblyCache = Assembly.Load(asmData);
			}						

			return null;
		}

		#endregion

		#region Private methods

		private static string GetResourceAssemblyName(Assembly assembly)
		{
			string assemblyName = assembly.FullName;
			int firstComma = assemblyName.IndexOf(',');
			if (firstComma >= 0)
				assemblyName = assemblyName.Substring(0, firstComma);
			// The resource name is this assembly's simple name written three times in a row.
			assemblyName = assemblyName + assemblyName + assemblyName;

			return assemblyName;
		}

		#endregion

		#region Other

		// This is only used for single assemblies.  If your dll has
		// multiple missing assemblies, you must create a handler to
		// search within each assembly.
		private static Assembly ResolveResource(object sender, ResolveEventArgs args)
		{						
			// Get the assembly that contains the embedded resource
			if (assemblyCache == null)
			{
				Assembly parentAssembly = Assembly.GetExecutingAssembly();

				// Get the embedded resource
				string assemblyName = GetResourceAssemblyName( parentAssembly );
				assemblyCache = Assembly.Load( assemblyName );
			}
						
			if (assemblyCache != null)
			{
				// Get a list of resource names from the manifest
				string[] resources = assemblyCache.GetManifestResourceNames();

				foreach (string name in resources)
				{
					// Answers only for exact resource-name matches in the cached assembly.
					if (name == args.Name)
					{
						return assemblyCache;
					}
				}

				return null;
			}
			
			return assemblyCache;
					
		}
		#endregion
	}
}
