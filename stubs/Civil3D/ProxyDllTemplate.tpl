// Stand-in for the Subassembly Composer template ProxyDllTemplate.tpl that Civil 3D keeps beside its executable.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		public void Draw()
		{
			Write("Draw");
		}

		public void GetLogicalNames()
		{
			Write("GetLogicalNames");
		}

		public void GetInputParameters()
		{
			Write("GetInputParameters");
		}

		public void GetOutputParameters()
		{
			Write("GetOutputParameters");
		}

		private static void Write(string method)
		{
			Console.WriteLine(method + " %XamlFileName_Proxy% %Version_Proxy%");
		}
	}
}
