// Stand-in for Roslyn C# (RoslynCSharp): compiles C# source at run time with Microsoft.CodeAnalysis.CSharp and calls into it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace RoslynCSharp
{
    public class ScriptDomain
    {
        static List<MetadataReference> references;
        static int compileCount;

        public static ScriptDomain CreateDomain(string domainName, bool initCompiler = true, bool makeActiveDomain = true) => new ScriptDomain();

        // Compiles against the loaded assemblies (the game's included) and the runtime's, loads the result from
        // memory, and returns its main type: the first public top-level type, or else the first one.
        public ScriptType CompileAndLoadMainSource(string cSharpSource)
        {
            CSharpCompilation compilation = CSharpCompilation.Create("Script" + ++compileCount,
                new[] { CSharpSyntaxTree.ParseText(cSharpSource) }, GetReferences(),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));
            using MemoryStream image = new MemoryStream();
            var result = compilation.Emit(image);
            if (!result.Success)
                throw new Exception("Compiling the script failed:\n" + string.Join("\n",
                    result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.ToString())));

            Type[] types = Assembly.Load(image.ToArray()).GetTypes()
                .Where(t => t.DeclaringType == null && !t.IsDefined(typeof(CompilerGeneratedAttribute), false)).ToArray();
            Type main = types.FirstOrDefault(t => t.IsPublic) ?? types.FirstOrDefault();
            if (main == null) throw new Exception("The script declares no type");
            return new ScriptType(main);
        }

        static List<MetadataReference> GetReferences()
        {
            if (references != null) return references;
            IEnumerable<string> loaded = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)).Select(a => a.Location);
            IEnumerable<string> platform = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
            // One file per assembly name, loaded ones first, since two of the same identity would clash.
            return references = loaded.Concat(platform)
                .GroupBy(p => Path.GetFileNameWithoutExtension(p), StringComparer.OrdinalIgnoreCase)
                .Select(g => (MetadataReference)MetadataReference.CreateFromFile(g.First())).ToList();
        }
    }

    public class ScriptType
    {
        readonly Type type;

        public ScriptType(Type type) { this.type = type; }

        // Invokes a static method of the type by name, private ones included; its exceptions propagate unwrapped.
        public object CallStatic(string name, params object[] args)
        {
            MethodInfo method = type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingMethodException(type.FullName, name);
            return method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
