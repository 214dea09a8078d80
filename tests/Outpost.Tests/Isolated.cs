using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Outpost.Tests
{
    /// <summary>
    /// Runs a test in a fresh copy of the game, the engine stand-in and the backend, as a new start of the app would:
    /// their static state (singletons, managers, the frame loop) does not leak from one test into the next.
    /// A test begins with <c>if (Isolated.Run(this)) return;</c>: outside, it runs the same test method inside a new
    /// load context and returns true; inside, it returns false and the body runs.
    /// </summary>
    public static class Isolated
    {
        private static readonly string[] Fresh = { "Outpost.Tests", "Outpost", "Stubs", "Player", "OutpostServer" };

        public static bool Run(object test, [CallerMemberName] string method = null)
        {
            if (AssemblyLoadContext.GetLoadContext(typeof(Isolated).Assembly) != AssemblyLoadContext.Default)
            {
                return false;
            }

            var context = new FreshContext();
            Assembly tests = context.LoadFromAssemblyName(typeof(Isolated).Assembly.GetName());
            Type type = tests.GetType(test.GetType().FullName, true);
            try
            {
                type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            return true;
        }

        private sealed class FreshContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return Array.IndexOf(Fresh, name.Name) >= 0 && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
