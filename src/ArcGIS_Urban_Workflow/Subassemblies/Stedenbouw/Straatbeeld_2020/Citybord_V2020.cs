/*
 * Wraps a subassembly whose real implementation sits in a proxy assembly built at run time from a
 * shared source template. The static constructor runs once per application domain, before the type
 * is first used. It compiles the template into a DLL beside this assembly when that DLL is missing
 * or older than the template, then loads it by reflection. It caches one proxy instance and four
 * MethodInfo handles in static fields. Every instance method forwards to that shared proxy with no
 * arguments.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.Remoting;
using Microsoft.CSharp;
using System.CodeDom.Compiler;

namespace Subassembly
{
	internal class Citybord_V2020
	{
		public Citybord_V2020()
		{
		}

		static Citybord_V2020()
		{
			string subassemblyAssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string proxyDLLFile = Path.Combine(subassemblyAssemblyDir, "9f1b528e95f14363be05527a558de595_Proxy.dll");
			string templatesDir = Path.GetDirectoryName(Application.ExecutablePath);
			string proxyFileTemplate = Path.Combine(templatesDir, "ProxyDllTemplate.tpl");

			// The proxy assembly does not exist, or the proxy file template is newer. Need to compile source codes to generate it.
			bool needRecompile = false;
			// The template's timestamp is compared only when the DLL exists. A DLL that exists
			// with no template present is loaded as is.
			if (!File.Exists(proxyDLLFile))
				needRecompile = true;
			else if (File.Exists(proxyFileTemplate))
			{
				DateTime ProxyDLLFileLastWriteTime = File.GetLastWriteTime(proxyDLLFile);
				DateTime ProxyFileTemplateLastWriteTime = File.GetLastWriteTime(proxyFileTemplate);
				if (ProxyDLLFileLastWriteTime < ProxyFileTemplateLastWriteTime)
					needRecompile = true;
			}

			if (needRecompile)
			{
				// If both the DLL and the template are missing, this read throws, and the type
				// fails to initialize.
				string sourceCodes = File.ReadAllText(proxyFileTemplate);
				sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "Citybord_V2020");
				sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "9f1b528e95f14363be05527a558de595");
				sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.2.1758.0");

				string[] referencedAssemblies = {"System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"};

				// The stale DLL is removed first so the compiler can write a fresh one to the same
				// path.
				if (File.Exists(proxyDLLFile))
					File.Delete(proxyDLLFile);
				CompileCodes(sourceCodes, referencedAssemblies, proxyDLLFile);
			}

			InitializeMethods(proxyDLLFile);
		}

		static void InitializeMethods(string dllFile)
		{
			// Any load or lookup failure is swallowed, leaving the cached fields null so later
			// Invoke calls throw instead.
			try
			{
				Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
				Type subassemblyProxyType = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Citybord_V2020", true);
				_DrawMethod = subassemblyProxyType.GetMethod("Draw");
				_GetLogicalNamesMethod = subassemblyProxyType.GetMethod("GetLogicalNames");
				_GetInputParametersMethod = subassemblyProxyType.GetMethod("GetInputParameters");
				_GetOutputParametersMethod = subassemblyProxyType.GetMethod("GetOutputParameters");
				_subassemblyProxy = Activator.CreateInstance(subassemblyProxyType);
			}
			catch(Exception)
			{
			}
		}

		static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
		{
			// The third argument asks the compiler for debug information.
			CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
			cp.GenerateExecutable = false;
			using (CSharpCodeProvider provider = new CSharpCodeProvider())
			{
				CompilerResults results = provider.CompileAssemblyFromSource(cp, new string[] { sourceCodes});
				if (results.Errors.HasErrors)
					throw new System.ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
			}
		}

		public void Draw()
		{
			// The target is the single static proxy, so all Citybord_V2020 instances share its
			// state.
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

		/// <summary>
		/// Static field initializers run before the static constructor body, so these nulls never
		/// overwrite what InitializeMethods sets.
		/// </summary>
		private static object _subassemblyProxy = null;

		private static MethodInfo _DrawMethod = null;

		private static MethodInfo _GetLogicalNamesMethod = null;

		private static MethodInfo _GetInputParametersMethod = null;

		private static MethodInfo _GetOutputParametersMethod = null;
	}
}
