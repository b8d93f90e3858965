// Stand-in for Autodesk Civil 3D, the host program: loads a subassembly's DLL, creates its class by name and calls it as Civil 3D does.
using System;
using System.Reflection;

namespace Civil3D
{
	internal class Program
	{
		static void Main(string[] args)
		{
			Type subassemblyType = Assembly.LoadFrom(args[0]).GetType(args[1], true);
			object subassembly = Activator.CreateInstance(subassemblyType);
			foreach (string methodName in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
				subassemblyType.GetMethod(methodName).Invoke(subassembly, null);
		}
	}
}
