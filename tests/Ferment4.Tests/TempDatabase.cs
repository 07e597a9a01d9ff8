using System;
using System.IO;
using Ferment4Data;
using Xunit;

// DataManager, DeviceManager and TaskManager are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ferment4.Tests
{
    /// <summary>
    /// Points DataManager at a new temporary database file and removes it afterwards.
    /// </summary>
    public class TempDatabase : IDisposable
    {
        private readonly string mFile = Path.Combine(Path.GetTempPath(), "ferment4-" + Guid.NewGuid().ToString("N") + ".db");

        public TempDatabase()
        {
            DataManager.Filename = mFile;
            DataManager.ConnectString = "Data Source = " + mFile + "; Version=3;";
        }

        public virtual void Dispose()
        {
            File.Delete(mFile);
        }
    }
}
