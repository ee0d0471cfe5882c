using System;
using System.IO;
using System.Reflection;

namespace KaraokeShell.Tests
{
    /// <summary>
    /// Runs a console program's entry point in a fresh temporary working folder, as a user
    /// starting it there would, and hands back what it printed and returned.
    /// </summary>
    public sealed class WorkingFolder : IDisposable
    {
        readonly string previous = Environment.CurrentDirectory;
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kstest-" + Guid.NewGuid().ToString("N"));

        public WorkingFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public int Run(Assembly program, out string output, params string[] args)
        {
            var console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                var result = (int)program.EntryPoint.Invoke(null, new object[] { args });
                output = writer.ToString();
                return result;
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
