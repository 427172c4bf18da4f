using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Resources;
using Support.Merging;
using System.Collections;

namespace Support
{
	/// <summary>
	/// Loads assemblies merged into this assembly as resources.
	/// </summary>
	class EmbeddedResourceLoader
	{
		#region Private members

		private static readonly Hashtable loadedAssemblies = new Hashtable();
		private static readonly Hashtable assemblyResourceNames = new Hashtable();

		#endregion

		#region Methods



        /// <summary>
        /// Loads the merged assemblies into the resolver collection.
        /// </summary>
        internal static void ExtractEmbeddedFiles()
		{
			string names = MergedAssemblyList.Names;
			
            // Performance gain : basic loop instead of linq.
            char[] chars = names.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)~(chars[i]);
            }
            names = new string(chars);

			// The list alternates assembly name and resource name, so entries are read in pairs.
			string[] nameBlocks = names.Split(new string[] { StringTable.GetString(16602) }, StringSplitOptions.RemoveEmptyEntries);

			if (nameBlocks == null || nameBlocks.Length < 0)
			{
				nameBlocks = new string[0];
			}

			for (int n = 0; n < nameBlocks.Length; n += 2)
			{
				// Entries with this resource prefix are written beside this assembly as files, not
				// loaded through the resolver.
				if (nameBlocks[n+1].StartsWith(StringTable.GetString(16607)))
				{
					// This dll *must* absolutly be located in the .exe directory, so let's extract it there.
					try
					{
						Assembly thisAssembly = Assembly.GetExecutingAssembly();
						string fileName = Path.Combine(Path.GetDirectoryName(thisAssembly.Location), nameBlocks[n]);
						
						// An existing file is never overwritten.
						if (!File.Exists(fileName))
						{
							foreach (string resName in thisAssembly.GetManifestResourceNames())
							{							
								if (resName == nameBlocks[n+1])
								{							
									Stream stm = thisAssembly.GetManifestResourceStream(resName);
									byte[] buffer = ResourceDecompressor.DecodeResource(stm);
									stm.Close();
									using (FileStream fsStm = new FileStream(fileName, FileMode.Create, FileAccess.Write))
									{
										fsStm.Write(buffer, 0, buffer.Length);
									}
								}
							}
						}
					}
					catch
					{
						// failed to write out an embedded assembly to "." - maybe there is already
						// an app running that is using it, so we can ignore this exception
					}
					continue;
				}

				// A later pair with the same name replaces the earlier one.
				assemblyResourceNames[nameBlocks[n]] = nameBlocks[n+1];
			}
			
			// Registered after the table is filled, so the handler can see every entry.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
		}

		private static string WriteTempFile(byte[] data, string directory, string name, string extension)
		{
			directory = Path.Combine(Path.GetTempPath(), directory);
			string finalFileName = Path.Combine(directory, name + extension);
			// A file already in the temp directory is reused without being rewritten.
			if (!File.Exists(finalFileName))
			{
				DirectoryInfo dirInfo = Directory.CreateDirectory(directory);

				using (FileStream fsSat = new FileStream(finalFileName, FileMode.Create, FileAccess.Write))
				{
					fsSat.Write(data, 0, data.Length);
				}
			}

			return finalFileName;
		}

		private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			// One lock serializes resolution, so the same assembly is not loaded twice by
			// concurrent requests.
			lock (loadedAssemblies)
			{
				Assembly resolvedAssembly = null;
				string strAssemblyName = args.Name;
				string assemblyResourceName = string.Empty;
				string storedName = null;
				foreach (string mergedAssemblyName in assemblyResourceNames.Keys)
				{
					// Matches the stored name with the same simple name as the requested one.
					if (GetShortName(mergedAssemblyName) == GetShortName(strAssemblyName))
					{
						resolvedAssembly = loadedAssemblies[mergedAssemblyName] as Assembly;
						if (resolvedAssembly != null)
							return resolvedAssembly;

						assemblyResourceName = assemblyResourceNames[mergedAssemblyName] as string;
						storedName = mergedAssemblyName;
						break;
					}
				}

                // No match means another resolver may handle the request.
                if (assemblyResourceName.Length == 0)
                    return null;
                
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
				foreach (string resourceName in currentAssembly.GetManifestResourceNames())
				{
                    if (resourceName == assemblyResourceName)
                    {
                        Stream stm = currentAssembly.GetManifestResourceStream(resourceName);
                        byte[] buffer = ResourceDecompressor.DecodeResource(stm);
                        stm.Close();
                        byte[] pdbBuffer = null;

                        try
                        {
							// The symbols resource name is the assembly's resource name with a
							// suffix added; a missing or unreadable one is ignored.
							assemblyResourceName += StringTable.GetString(16610);
                            // If we have a PDB file to go with the DLL we add that as well..
                            foreach (string pdbResourceName in currentAssembly.GetManifestResourceNames())
                            {
                                if (pdbResourceName == assemblyResourceName)
                                {
                                    Stream pdbStream = currentAssembly.GetManifestResourceStream(pdbResourceName);
                                    pdbBuffer = ResourceDecompressor.DecodeResource(pdbStream);
                                    pdbStream.Close();
                                }
                            }
                        }
                        catch (Exception) { }

						bool isSatAssembly = false;
						try
                        {
                            // try to load the satellite assembly
                            if (pdbBuffer == null)
                            {
                                resolvedAssembly = Assembly.Load(buffer);
                            }
                            else
                            {
                                // If loading with symbols fails, the raw image is loaded without
                                // them.
                                try
                                {
                                    resolvedAssembly = Assembly.Load(buffer, pdbBuffer);
                                }
                                catch (Exception)
                                {
                                    resolvedAssembly = Assembly.Load(buffer);
                                }
                            }
						}
                        catch (System.IO.FileLoadException)
						{
							// if Assembly.Load() fails with a FileLoadException, this then means that the assembly is an
							// unmanaged assembly (e.g. a satellite assembly based on the Managed C++ Resource-DLL project template)
							isSatAssembly = true;
						}
                        catch (BadImageFormatException)
                        {
                            isSatAssembly = true;
                        }

						// satellite assemblies that are based on the Managed C++ Resource-DLL project template
						// cannot be loaded from a byte[], so instead we load from file
						if (isSatAssembly)
						{
							// Images that cannot load from memory are written to a temp subfolder
							// named after the resource and loaded from disk.
							string name = GetShortName(strAssemblyName);
							string fileName = WriteTempFile(buffer, assemblyResourceName, name, StringTable.GetString(16613));							
							
                            // Also check to see if there is a accompanying PDB file for this satellite assembly
                            if (pdbBuffer != null)
                            {
								WriteTempFile(pdbBuffer, assemblyResourceName, name, StringTable.GetString(16622));
                            }
							
							resolvedAssembly = Assembly.LoadFile(fileName);
						}

						// Cached under the stored name, the key the lookup above reads.
						loadedAssemblies[storedName] = resolvedAssembly;
						return resolvedAssembly;
					}
				}

				return null; //Can not find an .dll file!
			}
        }

		private static string GetShortName(string assemblyName)
		{
			int firstComma = assemblyName.IndexOf(',');
			if (firstComma >= 0)
				assemblyName = assemblyName.Substring(0, firstComma);

			return assemblyName;
		}

		#endregion
	}
}
