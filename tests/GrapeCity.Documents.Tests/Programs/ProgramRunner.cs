using System.Reflection;
using Xunit;

namespace GrapeCity.Documents.Tests.Programs
{
    [CollectionDefinition("programs", DisableParallelization = true)]
    public class ProgramsCollection { }

    /// <summary>
    /// Runs a program's own Main in a scratch folder that holds copies of the inputs from the program's folder,
    /// as `dotnet run` does from that folder, with the given console input; returns the console output.
    /// </summary>
    internal static class ProgramRunner
    {
        private static string Root([System.Runtime.CompilerServices.CallerFilePath] string path = null) =>
            Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "../../.."));

        public static string Run(string assembly, string folder, string dir, string input = "", params string[] inputs)
        {
            foreach (var name in inputs)
                File.Copy(Path.Combine(Root(), folder, name), Path.Combine(dir, name), true);
            var main = Assembly.Load(assembly).EntryPoint;
            var oldDir = Environment.CurrentDirectory;
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Environment.CurrentDirectory = dir;
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { Array.Empty<string>() });
            }
            finally
            {
                Environment.CurrentDirectory = oldDir;
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }
    }
}
