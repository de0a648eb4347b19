/*
 * Builds, caches and loads a generated proxy assembly, then forwards four calls to one object
 * created from it. The static constructor runs once, before the class is first used. It decides
 * whether the cached DLL must be rebuilt, fills the placeholders of a text template, and compiles
 * the result. InitializeMethods then loads the DLL and stores the type's four methods and a single
 * instance in static fields. The public methods only invoke those stored methods on that shared
 * instance, with no arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;

namespace Subassembly
{
    internal class RStO12_Tafel_2_Zeile_1_1_V2020
    {
        private static object _subassemblyProxy = null;

        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        static RStO12_Tafel_2_Zeile_1_1_V2020()
        {
            // Compile source codes to get .dll file
            string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The cached DLL lives in this assembly's folder, while the template is looked up in
            // the host executable's folder, and the two folders can differ.
            string outputDllFile = Path.Combine(currentFolder, "00e8bcdb331e4ed1a15c27120e31c80e_Proxy.dll");

            // Find proxt template file
            string dllFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string proxyTemplateFile = Path.Combine(dllFolder, "ProxyDllTemplate.tpl");

            //Need to re-compile dll file if version information has been changed
            bool ifNeedCompiling = false;
            // A rebuild happens when the DLL is absent, or when the template exists and was
            // written later than the DLL. If the template is gone, an existing DLL is kept as it
            // is.
            if (!File.Exists(outputDllFile))
            {
                ifNeedCompiling = true;
            }
            else if (File.Exists(proxyTemplateFile))
            {
                DateTime dllDate = File.GetLastWriteTime(outputDllFile);
                DateTime templateDate = File.GetLastWriteTime(proxyTemplateFile);
                if (dllDate < templateDate)
                    ifNeedCompiling = true;
            }
            

            if (ifNeedCompiling)
            {
                // Create source codes
                string proxyTemplate = File.ReadAllText(proxyTemplateFile);
                // Each Replace swaps every occurrence of its placeholder as plain text. The class
                // name put in here must be the one GetType looks up in InitializeMethods.
                string sourceCodes = proxyTemplate.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_2_Zeile_1_1_V2020");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "00e8bcdb331e4ed1a15c27120e31c80e");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

                string assemblyDependedDll1 = "System.Windows.Forms.dll";
                string assemblyDependedDll2 = "Microsoft.CSharp.dll";
                string assemblyDependedDll3 = "System.dll";
                // The generated source compiles only against these assemblies, so template code
                // that needs any other reference fails in CompileCodes.
                string[] assembliesReferenced = new string[] { assemblyDependedDll1, assemblyDependedDll2, assemblyDependedDll3 };

                // Delete existed dll first
                if (File.Exists(outputDllFile))
                    File.Delete(outputDllFile);

                // The old DLL was deleted just before this, so a failed compile leaves no file
                // behind and the next run tries again. The exception escapes the static
                // constructor, which leaves the class unusable.
                CompileCodes(sourceCodes, assembliesReferenced, outputDllFile);
            }

            // This runs on every initialization, whether the DLL was just built or reused from an
            // earlier run.
            InitializeMethods(outputDllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any load, lookup or construction failure is rethrown, so it escapes the static
            // constructor as a compile failure does.
            try
            {
                Assembly customAssembly = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, which the catch below
                // reports.
                Type customType = customAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_2_Zeile_1_1_V2020", true);
                _DrawMethod = customType.GetMethod("Draw");
                _GetLogicalNamesMethod = customType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = customType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = customType.GetMethod("GetOutputParameters");

                // Because the field is static, this one instance is shared by every object of this
                // class.
                _subassemblyProxy = Activator.CreateInstance(customType);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load proxy assembly!", ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information, and GenerateExecutable false makes
            // the output a library at outputDLLPath.
            CompilerParameters compilerParams = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParams.GenerateExecutable = false;
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var results = provider.CompileAssemblyFromSource(compilerParams, sourceCodes);
                // Only errors fail the build and warnings are ignored. Each CompilerError's text
                // is joined into the message, one per line.
                if (results.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine
                        + string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
                }
            }
        }

        public void Draw()
        {
            // Invoke passes no arguments and the return value is discarded. An exception thrown
            // inside the proxy method arrives wrapped in TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            // Like the other forwarders, this depends on the static constructor having resolved
            // the method and created the shared instance.
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
