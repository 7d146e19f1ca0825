// Stand-in for Autodesk Civil 3D, not a rebuild of it: loads a subassembly DLL, creates its class by reflection
// and calls the named public parameterless methods in order. Arguments: DLL path, class full name, method names.
using System;
using System.Reflection;

namespace Civil3D
{
	class Program
	{
		static void Main(string[] args)
		{
			Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
			object subassembly = Activator.CreateInstance(type);
			for (int i = 2; i < args.Length; i++)
				type.GetMethod(args[i]).Invoke(subassembly, null);
		}
	}
}
