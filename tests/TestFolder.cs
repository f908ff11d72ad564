using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The storage and the instrument database are process-wide singletons: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LabBench.Tests
{
    /// <summary>
    /// The tests run in a working folder of their own, because C:\LabBench27 is a folder relative to
    /// the working directory under Mono.
    /// </summary>
    internal static class TestFolder
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Enter()
        {
            Root = Path.Combine(Path.GetTempPath(), "labbench-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Directory.SetCurrentDirectory(Root);

            // LocalStorage reads its default protocol repository when first touched: the stand-in in stubs/.
            var repository = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "protocol-repository");
            Environment.SetEnvironmentVariable("LABBENCH_REPOSITORY", new Uri(Path.GetFullPath(repository)).AbsoluteUri);
        }

        /// <summary>
        /// A new, empty folder under the working folder.
        /// </summary>
        public static string Create()
        {
            var path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
