using LabBench.Storage;
using LabBench.Storage.FileSystem;

namespace LabBench.Tests
{
    /// <summary>
    /// The one file storage of the test run: StorageDB can be created once per process.
    /// </summary>
    internal static class TestStorage
    {
        private static StorageDB storage;

        public static void Use()
        {
            if (storage != null)
                return;

            storage = StorageDB.Create(new FileStorageMethod(TestFolder.Create()));
            StorageDB.Connect(true);
        }
    }
}
