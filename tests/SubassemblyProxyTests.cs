/*
 * Runs the command-line host under mono in a fresh temp folder holding the built host, its
 * template and the subassembly DLL, then checks what it prints. Run joins the host's standard
 * output and error into one string, so each test compares either the exact call trace or an
 * exception name. The proxy DLL path and the template path are shared by the constructor and the
 * tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class SubassemblyProxyTests
{
	/// <summary>
	/// Text printed after each method name, so a call to Draw yields "Draw" followed by this line.
	/// </summary>
	const string Answer = " a6deab91d9334c18822344aa5ef57f48 13.0.613.0\n";
	readonly string folder = Directory.CreateTempSubdirectory().FullName;
	readonly string proxy, template;

	// Each test gets its own folder with Civil3D.exe, its template and the subassembly DLL, as built.
	public SubassemblyProxyTests()
	{
		// Four levels up from bin/config/framework reaches the repository root; config reuses this
		// build's configuration name for the copied files.
		string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
		string config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
		foreach (string file in new[] { "stubs/Civil3D/Civil3D.exe", "stubs/Civil3D/ProxyDllTemplate.tpl", "src/ItemSubassemblies/Mutterbodenabtrag/CH_DE_Mutterbodenabtrag_V2020_Proxy/CH_DE_Mutterbodenabtrag_V2020_Proxy.dll" })
			File.Copy(Path.Combine(root, Path.GetDirectoryName(file), "bin", config, "net48", Path.GetFileName(file)), Path.Combine(folder, Path.GetFileName(file)));
		proxy = Path.Combine(folder, "a6deab91d9334c18822344aa5ef57f48_Proxy.dll");
		template = Path.Combine(folder, "ProxyDllTemplate.tpl");
	}

	string Run(params string[] methods)
	{
		// Method names are joined with spaces, so a name containing a space would split into two
		// arguments.
		var start = new ProcessStartInfo("mono", "Civil3D.exe CH_DE_Mutterbodenabtrag_V2020_Proxy.dll Subassembly.CH_DE_Mutterbodenabtrag_V2020 " + string.Join(" ", methods)) { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
		using Process process = Process.Start(start);
		// Standard error is appended so that exception text from a failed load reaches the
		// assertions.
		string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
		process.WaitForExit();
		return output;
	}

	[Fact]
	public void FirstLoadCompilesTheProxyAndForwardsEachCall()
	{
		Assert.Equal("GetLogicalNames" + Answer + "GetInputParameters" + Answer + "GetOutputParameters" + Answer + "Draw" + Answer, Run("GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw"));
		Assert.True(File.Exists(proxy));
	}

	[Fact]
	public void TheProxyIsCompiledAgainOnlyWhenTheTemplateIsNewer()
	{
		Run();
		// The marker replacement makes the output show which template build actually ran.
		File.WriteAllText(template, File.ReadAllText(template).Replace("%Version_Proxy%", "changed"));
		// This date makes the edited template older than the proxy, so the old output is expected.
		File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddMinutes(-1));
		Assert.Equal("Draw" + Answer, Run("Draw"));
		// With the template gone, the existing proxy still answers.
		File.Move(template, template + ".old");
		Assert.Equal("Draw" + Answer, Run("Draw"));
		File.Move(template + ".old", template);
		File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddMinutes(1));
		// A newer template changes the output, so "changed" replaces the version text.
		Assert.Equal("Draw a6deab91d9334c18822344aa5ef57f48 changed\n", Run("Draw"));
	}

	[Fact]
	public void ATemplateThatDoesNotCompileOrHoldTheClassStopsTheLoad()
	{
		File.WriteAllText(template, "not C#");
		Assert.Contains("ApplicationException: Failed to compile assembly from source!", Run("Draw"));
		// This template compiles but lacks the requested class.
		File.WriteAllText(template, "public class Other { }");
		Assert.Contains("TypeLoadException", Run("Draw"));
	}
}
