// Stand-in for Rhino: the start that does Rhino's part for one plug-in. It loads the plug-in's
// assembly, creates the active document, the plug-in and every command (as Rhino does), calls
// the plug-in's load and prints the result; after a successful load it runs each command line
// read from standard input until the end of input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: RhinoHost.exe path/to/PlugIn.dll");
            return 2;
        }
        // Let deserialisation find the types of assemblies loaded from the plug-in's folder.
        AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == e.Name);
        var assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        types = types.Where(t => t.IsClass && !t.IsAbstract).ToArray();

        RhinoDoc.Create();
        var plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => typeof(PlugIn).IsAssignableFrom(t)), true);
        foreach (var t in types.Where(t => typeof(Command).IsAssignableFrom(t))) Activator.CreateInstance(t, true);

        string error = "";
        var code = plugIn.Load(ref error);
        Console.WriteLine(assembly.GetName().Name + " load: " + code);
        if (code != LoadReturnCode.Success)
        {
            if (!string.IsNullOrEmpty(error)) Console.WriteLine(error);
            Console.WriteLine("The licence was refused: the plug-in did not load.");
            return 1;
        }

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            var name = line.Trim();
            if (name.Length == 0) continue;
            Result result;
            try { result = RhinoApp.ExecuteCommand(RhinoDoc.ActiveDoc, name); }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                result = Result.Failure;
            }
            Console.WriteLine(name + ": " + result);
        }
        return 0;
    }
}
