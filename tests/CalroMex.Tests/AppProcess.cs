using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalroMex.Tests
{
    // Runs a static method of a test class in a fresh load of the app, its stand-ins and the host, as a new
    // process of the phone would: no static state is carried from one run to the next, only the data folder.
    public static class AppProcess
    {
        /// <summary>
        /// These are prefixes, not names: "Xamarin." takes every Xamarin assembly. Xunit and the
        /// framework stay shared, so assertion failures, strings, bools and nulls pass between a
        /// run and the test.
        /// </summary>
        private static readonly string[] Fresh = { "CalroMex", "AndroidHost", "Xamarin.", "Mono.Android", "Plugin.", "Acr.", "Microsoft.AppCenter", "FFImageLoading", "DLToolkit", "Newtonsoft.Json" };

        // The runs share this one process's thread pool, and the app blocks pool threads (sound threads, waits);
        // without room to start more at once, a timed tone can wait for the pool instead of its script.
        static AppProcess()
        {
            System.Threading.ThreadPool.SetMinThreads(64, 64);
        }

        public static object Run(Type type, string method, params object[] args)
        {
            var context = new AppLoadContext();
            // Loading the test class again inside the context makes its references to the app
            // resolve to this run's copies.
            var copy = context.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
            try
            {
                // Name-based lookups made during the run, such as Type.GetType, also resolve in
                // this context.
                using var reflection = context.EnterContextualReflection();
                return copy.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                // This line is never reached, since the rethrow above keeps the inner exception's
                // own stack trace.
                throw;
            }
        }

        private sealed class AppLoadContext : AssemblyLoadContext
        {
            private static readonly string Folder = Path.GetDirectoryName(typeof(AppProcess).Assembly.Location);

            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(Folder, name.Name + ".dll");
                // Null falls back to the default context shared by all runs. The context is not
                // collectible, so each run's copies stay loaded until the process ends.
                return Fresh.Any(f => name.Name.StartsWith(f, StringComparison.Ordinal)) && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }

    // A data folder of the app's own (CALROMEX_DATA) for one test, with the settings that point the stand-ins at it.
    public sealed class DataFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calromex-test-" + Guid.NewGuid().ToString("N"));

        public DataFolder()
        {
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("CALROMEX_DATA", Path);
            // Cleared so values left by an earlier test don't reach this one.
            Environment.SetEnvironmentVariable("CALROMEX_MIC_WAV", null);
            Environment.SetEnvironmentVariable("CALROMEX_BLE_DEVICES", null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CALROMEX_DATA", null);
            try
            {
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
