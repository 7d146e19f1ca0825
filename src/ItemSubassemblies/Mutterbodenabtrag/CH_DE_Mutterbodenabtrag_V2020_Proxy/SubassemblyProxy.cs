/*
 * Runs a subassembly whose real code lives in a proxy DLL that is built at run time from a text
 * template. The static constructor decides whether that DLL must be compiled, fills in the
 * template's placeholders and compiles it. It then loads the DLL, finds four methods by name and
 * creates one shared proxy instance. The public wrappers forward to that instance through
 * reflection, so every object of this class drives the same proxy.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.IO;

namespace Subassembly
{
	class CH_DE_Mutterbodenabtrag_V2020
	{
		/// <summary>
		/// Shared by every instance of this class and set once by InitializeMethods.
		/// </summary>
		private static object _subassemblyProxy = null;
		private static MethodInfo _DrawMethod = null;
		private static MethodInfo _GetLogicalNamesMethod = null;
		private static MethodInfo _GetInputParametersMethod = null;
		private static MethodInfo _GetOutputParametersMethod = null;

		/// <summary>
		/// Runs once before the class is first used; any exception here surfaces as a
		/// TypeInitializationException and leaves the type unusable.
		/// </summary>
		static CH_DE_Mutterbodenabtrag_V2020()
		{
			string executingFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string dllFile = Path.Combine(executingFolderPath, "a6deab91d9334c18822344aa5ef57f48_Proxy.dll");
			// The template is read from the host executable's folder, while the DLL sits beside
			// this assembly.
			string templateFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ProxyDllTemplate.tpl");
			bool compileAgain = false;
			if (!File.Exists(dllFile))
				compileAgain = true;
			else if (File.Exists(templateFile))
			{
				DateTime dllLastWriteTime = File.GetLastWriteTime(dllFile);
				DateTime templateLastWriteTime = File.GetLastWriteTime(templateFile);
				// A template edited after the DLL was last built triggers a rebuild; with no
				// template present, an existing DLL is used as is.
				if (dllLastWriteTime < templateLastWriteTime)
					compileAgain = true;
			}
			else
			{
				// don't need to re-compile dll, just use the existing dll
			}

			if (compileAgain)
			{
				string template = File.ReadAllText(templateFile);

				// The class name filled in here must match the type name that InitializeMethods
				// loads.
				string sourceCodes = template.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Mutterbodenabtrag_V2020");
				sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "a6deab91d9334c18822344aa5ef57f48");
				sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

				string windowFormDLL = "System.Windows.Forms.dll";
				string runtimeBinderDLL = "Microsoft.CSharp.dll";
				string systemDLL = "System.dll";
				string[] assembliesReferenced = new string[] { windowFormDLL, runtimeBinderDLL, systemDLL };

				// Deleting first means a failed compile leaves no DLL, so the next start tries to
				// compile again.
				if (File.Exists(dllFile))
					File.Delete(dllFile);
				CompileCodes(sourceCodes, assembliesReferenced, dllFile);
			}
			InitializeMethods(dllFile);
		}

		#region Methods
		private static void InitializeMethods(string dllFile)
		{
			try
			{
				Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
				// Passing true makes a missing type throw a TypeLoadException here instead of
				// returning null.
				Type type = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Mutterbodenabtrag_V2020", true);
				_DrawMethod = type.GetMethod("Draw");
				_GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = type.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
				 
				_subassemblyProxy = Activator.CreateInstance(type);
			}
			catch (Exception)
			{
				throw;
			}
		}

		private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument requests debug information; setting GenerateExecutable to false
			// makes the output a class library.
			CompilerParameters param = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
			param.GenerateExecutable = false;
  
			using (CSharpCodeProvider cscp = new CSharpCodeProvider())
			{
				CompilerResults results = cscp.CompileAssemblyFromSource(param, new string[] { sourceCodes });
				if (results.Errors.HasErrors)
				{
					throw new ApplicationException("Failed to compile assembly from source!" + results.Errors);
				}
			}
		}
		
		public void Draw()
		{
			// Passing null supplies no arguments, so the proxy method must take none; its return
			// value is dropped.
			_DrawMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetLogicalNames()
		{
			_GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetOutputParameters()
		{
			_GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
		}

		public void GetInputParameters()
		{
			_GetInputParametersMethod.Invoke(_subassemblyProxy, null);
		}
		#endregion
	}
}
