using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;

namespace RenbeTor.IO.WACP
{
	/// <summary>
	/// Contains support methods that are used in the MOIB dictionary. By convention much
	/// of this is private so that the application does not inadvertently call methods of
	/// this object that are intended for internal use only.
	/// </summary>
	public static class Support
    {
        /// <summary>
        /// Shared static table; any concurrent writers would need their own locking.
        /// </summary>
        internal readonly static Dictionary<string, WACPClassId> messageClasses = new Dictionary<string, WACPClassId>();

        /// <summary>
        /// A call to this method will cause an inspection of all the enumerations contained within
        /// all assemblies that are currently loaded in the AppDomain. Any exported enumeration marked
        /// with the WACPMessagesEnum attribute will be inspected to discover the system defined
        /// messages. Applications are free to implement their own method to discover any enumerated
        /// types, their members, and their mapping to message classes (for example to support named labels).
        /// </summary>
        /// <returns>a dictionary whose keys are message names and whose values are their
        /// message class ids.</returns>
        public static System.Collections.Generic.Dictionary<string,WACPClassId> GetAllMessages() {
			Dictionary<string, WACPClassId> result = new Dictionary<string,WACPClassId>();
			// Only assemblies already loaded are scanned; those loaded later are missed until this
			// is called again.
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				// Per-assembly try, so one assembly that fails to load its types does not stop the
				// scan of the rest.
				try
				{
					foreach(Type t in a.GetExportedTypes())
					{
						if(t.IsEnum && t.GetCustomAttributes(typeof(WACPMessagesEnumAttribute), false).Length>0)
						{
							// GetMembers with these flags returns the enum's named constants.
							foreach(MemberInfo mi in t.GetMembers(BindingFlags.GetField|BindingFlags.Static|BindingFlags.Public))
							{
								// Later duplicates overwrite earlier names across enums; the value
								// passes through int to reach WACPClassId.
								result[mi.Name] = (WACPClassId)(int)Enum.Parse(t, mi.Name);
							}
						}
					}
				}
				catch (TypeLoadException)
				{
					// we could always write a log message here if we need to analyze which assemblies
					// in out search path are failing.
				}
				catch (System.IO.FileNotFoundException)
				{
					// we could always write a log message here if we need to analyze which assemblies
					// in out search path are failing.
				}
				catch (System.Reflection.ReflectionTypeLoadException)
				{
					// we could always write a log message here if we need to analyze which assemblies
					// in out search path are failing.
				}
				catch (NotSupportedException)
				{
					// A dynamic assembly has no exported types to list.
				}
			}
			return result;
		}

        public static bool LoadDictionary(string Filename) {
            // ReadAllBytes lets file-not-found and IO errors propagate to the caller.
            return LoadDictionary(System.IO.File.ReadAllBytes(Filename));
        }
        public static bool LoadDictionaries(string Filename) {
            return LoadDictionaries(System.IO.File.ReadAllBytes(Filename));
        }
        public static bool LoadDictionary(byte[] dict) {
            return Externs.AppendDefinition(dict);
        }
        public static bool LoadDictionaries(byte[] dict) {
            // The plural form passes the length explicitly; the native side takes several
            // definitions from one buffer.
            return Externs.AppendDefinitions(dict, (uint)dict.Length);
        }

        private static List<Assembly> ScannedAssemblies = new List<Assembly>();
        private static List<string> ScannedFiles = new List<string>();

        /// <summary>
        /// Resolved once, relative to the executable, not to the working directory.
        /// </summary>
        private static readonly string CachedDefinitionsFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "CachedDefinitions");

        public static void UpdateEmbeddedDefinitionsCache()
        {
            // The lock covers both lists, so concurrent calls don't scan the same assembly or file
            // twice.
            lock(ScannedAssemblies)
            {
                foreach(Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (ScannedAssemblies.Contains(asm))
                        continue;

                    // Recorded before loading, so an assembly whose load throws is never retried.
                    ScannedAssemblies.Add(asm);

                    // Failures are swallowed so one bad resource does not block the others.
                    try {
                        LoadAssemblyDefinitions(asm);
                    } catch { continue; }
                }

                // A missing cache folder is skipped silently.
                if (System.IO.Directory.Exists(CachedDefinitionsFolder))
                foreach (string file in System.IO.Directory.GetFiles(CachedDefinitionsFolder, "*.bdd"))
                {
                    if (ScannedFiles.Contains(file))
                        continue;

                    // Marked as scanned before loading; a failed file is not retried unless the
                    // process restarts.
                    ScannedFiles.Add(file);

                    try {
                        LoadDictionary(file);
                    } catch { continue; }
                }
            }
        }

        public static void LoadAssemblyDefinitions(Assembly asm)
        {
            string[] names = asm.GetManifestResourceNames();
            foreach (string name in names) {
                // Case-insensitive extension match; .bdd holds one definition, .bdds several.
                if (name.ToLower().EndsWith(".bdd"))
                    LoadDictionary(GetBytes(asm, name));
                if (name.ToLower().EndsWith(".bdds"))
                    LoadDictionaries(GetBytes(asm, name));
            }
        }

        private static byte[] GetBytes(Assembly a, string fn)
        {
            using (System.IO.Stream s = a.GetManifestResourceStream(fn))
            {
                // Sized from s.Length; a single Read may return fewer bytes, which would leave the
                // tail zeroed.
                byte[] bytes = new byte[s.Length];
                s.Read(bytes, 0, (int)s.Length);
                return bytes;
            }
        }

        public static void SetGuid(System.Guid guid)
        {
            // Converted through MOIB.FromGuid before it is handed to the native rendezvous setter.
            Externs.SetRndzGuid(MOIB.FromGuid(guid));
        }
    }

}
