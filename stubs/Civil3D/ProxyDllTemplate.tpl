// Stand-in for the proxy source template that Civil 3D keeps beside its executable. No geometry: in Civil 3D the real runtime runs the subassembly's workflow here.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		public void Draw()
		{
			Report("Draw");
		}

		public void GetLogicalNames()
		{
			Report("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Report("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Report("GetOutputParameters");
		}

		static void Report(string methodName)
		{
			Console.WriteLine(methodName + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
		}
	}
}
