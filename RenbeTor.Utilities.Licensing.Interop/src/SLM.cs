/*
 * Declares the native entry points of three licensing client libraries (lsapiw32.dll,
 * clgsapi32w.dll, lsinit32.dll), the constants that size their buffers, and helpers that marshal
 * arrays of rmsLicenseInfoT. The public SFNTrmsRequestLicenseGeneration wrapper uses
 * MarshalToPointer to build an unmanaged block, calls the private native overload of the same
 * name, and reads each returned record back with MarshalToObject. It then frees the block.
 * AssemblyLoader finds a Type by full name in three stages: Type.GetType, then assemblies already
 * loaded outside the GAC, then DLLs loaded from the application base directory and its relative
 * probing path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;

using RenbeTor.Utilities.Reflection;

namespace RenbeTor.Utilities.Licensing.Interop
{
    /// <summary>
    /// Field layouts and signatures here must match the native declarations exactly. Strings pass
    /// as ANSI, and calls use cdecl except VLSsetCustomExFunc and VLSgetTrialPeriodLeft, which
    /// declare no calling convention and so get the platform default.
    /// </summary>
    internal class SLM
    {

        #region Structures

        #endregion

        #region Constant

        public const String LS_ANY = "";
        public const int VLS_ON = 1;
        public const int VLS_OFF = 0;
        /// <summary>
        /// Shifting 0xFFFFFFFF right by 21 keeps the low 11 bits, giving 0x7FF.
        /// </summary>
        public const UInt32 VLS_LOCK_ALL = 0xFFFFFFFF >> 21; // Legacy SafeNet Licenses Only
        public const int VLS_NO_EXPIRATION = -1;
        public const int MAX_CPU_ID_LEN = 24;
        public const int VLS_CUSTOMEX_SIZE = 64;
        public const int MAXFEALEN = 64;
        public const int MAXLEN = 64;
        public const int SITEINFOLEN = 150;
        public const int MAXCLLOCKLEN = 200;
        /// <summary>
        /// LS_* codes are uint so they can be compared with LSRequest's uint result, while the
        /// VLS_* codes are int to match the int-returning VLS calls.
        /// </summary>
        public const uint LS_SUCCESS = 0;
        public const uint LS_NOLICENSESAVAILABLE = 0xc8001006;
        public const uint LS_NO_MORE_UNITS = 0xc800100c;
	    public const uint LS_LICENSE_EXPIRED	= 0xc800100d;
        public const int VLS_NO_LICENSE_GIVEN = 1;
        public const int VLS_NO_MORE_FEATURES = 10; /* number of seats is exludted 	*/
        public const int VLS_CALLING_ERROR = 11; /* Programming error		*/
        public const int VLS_NO_SUCH_FEATURE = 18;
        public const int VLS_FILE_OPEN_ERROR = 50; /* License File                 */

        //[Imported from lsrms.h]
        public const String RMS_LANG_INVARIANT_CULTURE = "";
        public const String RMS_DEFAULT_AUTHENTICATION_TYPE = "com.sfnt.authenticator.default";
        /// <summary>
        /// The struct buffers sized from these add one slot for the terminating nul, so
        /// RMS_LICENSE_SZ of 2048 gives a 2049-char licenseCode.
        /// </summary>
        public const int RMS_LICENSE_SZ = 2048;
        public const int RMS_MAX_USERNAME_SZ = 64;
        public const int RMS_MAX_AUTHN_DATA_SZ = 128;
        public const int RMS_MAX_AUTHN_TYPE_SZ = 64;
        public const int RMS_MAX_TEMPLATE_NAME_SZ = 50;
        public const int RMS_MAX_ERRORMSG_SZ = 512;
        public const int RMS_MAX_NUM_SUBNET = 7;
        public const int RMS_MAX_SUBNET_LEN = 16;
        public const int RMS_MAX_PARAMETER_LEN = 256;
        public const int RMS_MAX_LOCK_CODE_LEN = 20;

        #endregion Constant

        #region Client Functions

        /// <summary>
        /// UnitsReqd, challenge and lshandle are passed by reference, so the native call can write
        /// a value back into each of them.
        /// </summary>
        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint LSRequest(String LicenseSystem, String PublisherName, String FeatureName, String Version, ref uint UnitsReqd, String LogComment, ref CHALLENGE challenge, ref int lshandle);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int LSRelease(int handle, uint UnitsReqd, String LogComment);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSsetContactServer(String server_name);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSerrorHandle(int errorHandle);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSgetFeatureInfo(String feature_name, String version, int index, String unused, ref VLSFeatureInfo feature_info);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSinitialize();

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLScleanup();

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSinitMachineID(ref VLSmachineID machineID);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSgetMachineID(UInt32 lock_selector_in, ref VLSmachineID machineID, ref UInt32 lock_selector_out);

        /// <summary>
        /// The native side writes the lock code into lockCode, so the StringBuilder's capacity must
        /// be at least lockCodeLen.
        /// </summary>
        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSmachineIDToLockCodeEx(ref VLSmachineID machineID, UInt32 lock_selector, StringBuilder lockCode, int lockCodeLen, int unusesd);


        /// <summary>
        /// The native library keeps the delegate passed to VLSsetCustomExFunc as a function
        /// pointer. The managed delegate instance must therefore stay referenced for as long as the
        /// library may call it, or the garbage collector can reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CustomExCB(IntPtr pCustomExTable, ref int pCount);

        [DllImport("lsapiw32.dll")]
        public static extern int VLSsetCustomExFunc(CustomExCB cb);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi)]
        public static extern int VLSgetTrialPeriodLeft(String feature_name, String version, ref UInt32 trialperiod, String unused1);

        [DllImport("lsapiw32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int VLSsetFileName(VLS_FILE_TYPE filetype, String fileName, String unused1, ref int unused2);

        [DllImport("clgsapi32w.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SFNTrmsRequestLockSelector(int handle, String authCode, int authCodeLength, int typeFlag, ref rmsLockSelInfoT lockSelector, ref int lockSelectorLength, IntPtr reserved);

        /// <summary>
        /// Up to errMsgLength characters are written into errMsg, so its capacity must cover that
        /// length; RMS_MAX_ERRORMSG_SZ gives a size for it.
        /// </summary>
        [DllImport("clgsapi32w.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SFNTrmsGetLastErrorMessage(int handle, StringBuilder errMsg, int errMsgLength, IntPtr reserved);

        /// <summary>
        /// The int handle written back here is what the other clgsapi32w.dll calls take as their
        /// first argument, and SFNTrmsCloseSession ends that session.
        /// </summary>
        [DllImport("clgsapi32w.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SFNTrmsOpenSession(String server, int serverNameLength, ref rmsAuthenticationIdT authID, String lang, int langLength, ref int handle, IntPtr reserved);

        [DllImport("clgsapi32w.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int SFNTrmsCloseSession(int handle);

        [DllImport("lsinit32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int sntlInitStandaloneSystem(String guid, String featureName, String featureVersion);

        #endregion Client Functions

        #region SpecialFunction

        /// <summary>
        /// Allocates length × SizeOf(type) bytes of unmanaged memory and writes the same buffer
        /// value into every slot, stepping one element size at a time. For example, length 3 with
        /// element size S writes copies at offsets 0, S and 2S. The caller owns the block and must
        /// release it with Marshal.FreeHGlobal.
        /// </summary>
        internal static unsafe IntPtr MarshalToPointer(object buffer, Type type, int length)
        {
            int i;
            int offset = 0;

            int TotalMemoryBufferSize = (Marshal.SizeOf(type) * length);

            try
            {
                IntPtr pionter = IntPtr.Zero;

                pionter = Marshal.AllocHGlobal(TotalMemoryBufferSize);

                for (i = 0; i < length; i++)
                {
                    // fDeleteOld is false because the memory was just allocated and holds no
                    // earlier structure to free.
                    Marshal.StructureToPtr(buffer, (IntPtr)(pionter.ToInt32() + offset), false);
                    offset = offset + Marshal.SizeOf(type);
                }

                return pionter;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception caught!!!");
                Console.WriteLine("Source : " + ex.Source);
                Console.WriteLine("Message : " + ex.Message);

                // A zero pointer is the failure signal, and the wrapper below checks for it.
                return (IntPtr)0;
            }
        }

        /// <summary>
        /// Copies the structure at IntPtrBuf into a new boxed managed object of the given type; the
        /// caller casts the result.
        /// </summary>
        internal static Object MarshalToObject(System.IntPtr IntPtrBuf, Type type)
        {
            return Marshal.PtrToStructure(IntPtrBuf, type);
        }

        /// <summary>
        /// The raw native form takes an unmanaged IntPtr for licenseInfo; the managed overload
        /// below differs only in that parameter.
        /// </summary>
        [DllImport("clgsapi32w.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int SFNTrmsRequestLicenseGeneration(int handle, String authCode, int authCodeLength, int typeFlag, ref rmsLockInfoExT lockCode, int lockCodeLength, String logComments, int logCommentLength, IntPtr licenseInfo, ref int licenseCount, ref rmsParameterT expandPar);

        /// <summary>
        /// licenseInfo.Length sets how many records the unmanaged block holds, and licenseCount
        /// comes back from the native call. At most the smaller of the two is copied out: with an
        /// array of 4 and a licenseCount of 6, only 4 records are read.
        /// </summary>
        internal static unsafe int SFNTrmsRequestLicenseGeneration(int handle, String authCode, int authCodeLength, int typeFlag, ref rmsLockInfoExT lockCode, int lockCodeLength, String logComments, int logCommentLength, ref rmsLicenseInfoT[] licenseInfo, ref int licenseCount, ref rmsParameterT expandPar)
        {

            // An empty record serves as the template written into every slot, so the native side
            // receives initialized memory.
            rmsLicenseInfoT tmpLicenseInfo = new rmsLicenseInfoT();
            int i = 0;
            int offset = 0;
            int result = 0;


            IntPtr ptr = MarshalToPointer(tmpLicenseInfo, typeof(rmsLicenseInfoT), licenseInfo.Length);

            if (ptr == (IntPtr)0)
            {
                // 26 is returned when the block could not be built, and the native function is not
                // called.
                result = 26;
                return result;
            }

            result = SFNTrmsRequestLicenseGeneration(handle, authCode, authCodeLength, typeFlag, ref lockCode, lockCodeLength, logComments, logCommentLength, ptr, ref licenseCount, ref expandPar);

            // Records are copied back only on a zero result; on any other code the array is left
            // as it was.
            if (result == 0)
            {
                for (i = 0; i < licenseCount; i++)
                {
                    if (licenseInfo.Length <= i)
                    {
                        break;
                    }
                    licenseInfo[i] = (rmsLicenseInfoT)MarshalToObject((IntPtr)(ptr.ToInt32() + offset), typeof(rmsLicenseInfoT));

                    offset = offset + Marshal.SizeOf(typeof(rmsLicenseInfoT));
                }
            }

            // The block is freed whether or not the call succeeded. The records copied out are
            // managed objects and do not point into it.
            Marshal.FreeHGlobal(ptr);

            return result;
        }

        #endregion
    }

}

namespace RenbeTor.Utilities.Reflection
{
    #region Assembly Loader
    public static class AssemblyLoader
    {
        /// <summary>
        /// Searches the current AppDomain.
        /// </summary>
        public static Type? GetType(string typeFullName)
        {
            return GetType(typeFullName, AppDomain.CurrentDomain);
        }

        /// <summary>
        /// Returns null when none of the stages finds the type. The first stage passes ignoreCase
        /// true, so it matches regardless of letter case, while the later stages compare FullName
        /// exactly.
        /// </summary>
        public static Type? GetType(string typeFullName, AppDomain targetDomain)
        {
            // Try to get it locally first, since that should be faster.
            Type? foundType = Type.GetType(typeFullName, false, true);

                //Haven't found the type yet.  Search the App's Base Directory for the dll containing the named type
                //Search the Base directory plus the configured legacy relative probing path
                if (foundType == null)
                {
                    // Assemblies loaded from the global assembly cache are excluded from this
                    // search.
                    var currentAssemblies = (from a in targetDomain.GetAssemblies() where !a.GlobalAssemblyCache select a);

                    // Only the types that load are searched, and where more than one assembly
                    // defines the name, the first loaded one gives it.
                    Assembly? asm = currentAssemblies.Where(a => LoadableTypes(a).Count(t => t.FullName == typeFullName) == 1)
                        .FirstOrDefault<Assembly>();
                    if (asm != null)
                        foundType = asm.GetType(typeFullName);
                    
                    if (foundType == null)
                    {
                        //Load all the libraries in the app directory except the ones we've already searched
                        var baseDir = new DirectoryInfo(targetDomain.BaseDirectory);
                        // GetFiles with a pattern lists the top directory only, not its
                        // subdirectories.
                        IEnumerable<FileInfo> fileInfo = baseDir.GetFiles("*.dll");
                        if (!string.IsNullOrEmpty(targetDomain.RelativeSearchPath))
                        {
                            // The probing path is relative to the base directory, not the current one.
                            var relPath = new DirectoryInfo(Path.Combine(targetDomain.BaseDirectory, targetDomain.RelativeSearchPath));
                            IEnumerable<FileInfo> nearby = relPath.GetFiles("*.dll");
                            if (nearby.Count() > 0)
                                fileInfo = fileInfo.Concat(nearby);
                        }
                        IEnumerable<string> currentLocation = currentAssemblies.Select(a => a.FullName);
                        List<string> remaining = fileInfo.Select(f => f.FullName).Except(currentLocation).ToList();

                        //Search the list of dlls to load by name in the name of the type we seek
                        if (remaining.Count > 0)
                            for (int i = 0; (foundType == null) && (i <= remaining.Count - 1); i++)
                            {
                                // Only BadImageFormatException is caught here, so any other
                                // failure from LoadFrom, Load or Single propagates to the caller.
                                try
                                {
                                    // Each file is loaded with LoadFrom. When it defines exactly
                                    // one type with the sought name, it is reloaded by display
                                    // name through Assembly.Load, and the type is taken from that
                                    // copy. The loop stops at the first match.
                                    Assembly upcomingAssembly = Assembly.LoadFrom(remaining[i]);
                                    if (LoadableTypes(upcomingAssembly).Count(t => t.FullName == typeFullName) == 1)
                                    {
                                        Assembly loadedAssembly = Assembly.Load(upcomingAssembly.FullName);
                                        foundType = LoadableTypes(loadedAssembly).Single(t => t.FullName == typeFullName);
                                    }
                                }
                                catch (BadImageFormatException)
                                {
                                    //Soak it. BadImageFormat is thrown when the code tries to load a native dll which doesn't contain .NET code.
                                }
                            }
                    }
                }
            return foundType;
        }

        /// <summary>
        /// The types of an assembly that load: one whose dependencies are missing still gives the
        /// rest of its types instead of throwing.
        /// </summary>
        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load appear as null entries in e.Types, so they are
                // filtered out.
                return e.Types.Where(t => t != null);
            }
        }

        #region AssemblyResolveHandler
        /// <summary>
        /// Resolves a requested name by loading it into the reflection-only context.
        /// </summary>
        static Assembly targetDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs e)
        {
            return Assembly.ReflectionOnlyLoad(e.Name);
        }

        /// <summary>
        /// Resolves a requested name by loading it through Assembly.Load.
        /// </summary>
        static Assembly targetDomain_AssemblyResolve(object sender, ResolveEventArgs e)
        {
            return Assembly.Load(e.Name);
        }
        #endregion
    }
    #endregion
}
