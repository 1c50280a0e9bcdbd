using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Permissions;
using System.Configuration.Install;

namespace MOIBCodeGenerator
{
    /// <summary>
    /// Installer class which registers the assembly with COM through the regasm tool
    /// when it is installed, and unregisters it when it is rolled back or uninstalled.
    /// </summary>
    [RunInstaller(true)]
    public class RegisterDll : Installer
    {
        /// <summary>path combining the DLL name with the current execution directory</summary>
        string componentPath = Path.Combine(Path.GetDirectoryName(((System.Reflection.Assembly) typeof(RegisterDll).
            Assembly).Location), "MOIBCodeGenerator.dll");
        /// <summary>path combining the .NET Framework install location and the regasm.exe tool</summary>
        string regasmPath = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe");
        
        /// <summary>
        /// Installer override which launches the Regasm tool to register the DLL with COM.
        /// </summary>
        /// <param name="savedState">saved installer state, passed on to the base class</param>
        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Commit(System.Collections.IDictionary savedState)
        {
            // The base Commit runs first so the installer state is finalised before registration
            // is launched.
            base.Commit(savedState);
            // Commit waits for regasm and reports a failed registration; /codebase records the
            // file path in the registry.
            using (Process regasm = Process.Start(regasmPath, "/codebase \"" + componentPath + "\""))
            {
                regasm.WaitForExit();
                if (regasm.ExitCode != 0)
                    throw new InstallException("regasm could not register " + componentPath + " (exit code " + regasm.ExitCode + ").");
            }
        }
        
        /// <summary>
        /// Installer override which passes the installer state dictionary to the base class.
        /// </summary>
        /// <param name="stateSaver">dictionary of the installer state</param>
        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // No registration here; registration happens only in Commit, after the install has
            // succeeded.
            base.Install(stateSaver);
        }
        
        /// <summary>
        /// Installer override which undoes the registration of the DLL with COM.
        /// </summary>
        /// <param name="savedState">saved installer state, passed on to the base class</param>
        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            // Rollback can follow a failed install in which Commit never ran, so this unregister
            // call may target an assembly that was never registered.
            base.Rollback(savedState);
            // Path is quoted so an install directory with spaces reaches regasm as a single
            // argument.
            Process.Start(regasmPath, "/unregister \"" + componentPath + "\"");
        }
        
        /// <summary>
        /// Installer override which undoes the registration of the DLL with COM.
        /// </summary>
        /// <param name="savedState">saved installer state, passed on to the base class</param>
        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
            // Launched without waiting; regasm's exit code is not checked.
            Process.Start(regasmPath,"/unregister \"" + componentPath + "\"");
        }
    }
}
