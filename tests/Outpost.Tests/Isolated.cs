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
        /// <summary>
        /// Only these assemblies are loaded again in each fresh context. Any other name falls back
        /// to the default context, so the test framework and the runtime stay shared with the outer
        /// run.
        /// </summary>
        private static readonly string[] Fresh = { "Outpost.Tests", "Outpost", "Stubs", "Player", "OutpostServer" };

        public static bool Run(object test, [CallerMemberName] string method = null)
        {
            // Inside a fresh context this assembly was loaded by FreshContext rather than the
            // default context, so the caller's body runs.
            if (AssemblyLoadContext.GetLoadContext(typeof(Isolated).Assembly) != AssemblyLoadContext.Default)
            {
                return false;
            }

            InFreshContext(test.GetType(), method);
            return true;
        }

        /// <summary>
        /// Runs a public method of the tests (static, or on a new instance) in a fresh copy of the game, the engine
        /// stand-in and the backend, as a new start of the app would; e.g. the second start of a test that starts twice.
        /// </summary>
        public static void InFreshContext(Type type, string method, params object[] args)
        {
            var context = new FreshContext();
            Type fresh = context.LoadFromAssemblyName(type.Assembly.GetName()).GetType(type.FullName, true);
            MethodInfo info = fresh.GetMethod(method);
            try
            {
                info.Invoke(info.IsStatic ? null : Activator.CreateInstance(fresh), args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the test's own exception with its original stack trace, so the runner
                // reports the failing assertion instead of the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private sealed class FreshContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                // Returning null lets the default context resolve the name. That happens for names
                // outside Fresh and for files missing beside the tests.
                return Array.IndexOf(Fresh, name.Name) >= 0 && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
