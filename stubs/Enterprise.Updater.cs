// Replacement for the product's updater tasks: only the members this component calls, and the calls
// that the updater makes on the component's smoke tester and bases backuper.
using System.IO;
using System.Linq;

namespace Enterprise.Updater.Tasks
{
    /// <summary>
    /// Checks freshly updated bases; throws when they must be rejected.
    /// </summary>
    public interface IBasesSmokeTester
    {
        void PerformBasesSmokeTest();
    }
}

namespace Enterprise.Updater.Tasks.UpdaterTransactions
{
    public sealed class BasesBackuperArguments
    {
        public BasesBackuperArguments(string basesFolder, string backupFolder)
        {
            BasesFolder = basesFolder;
            BackupFolder = backupFolder;
        }

        public string BasesFolder { get; }

        public string BackupFolder { get; }
    }

    /// <summary>
    /// Copies the bases folder's files into the backup folder before an update, leaving out the
    /// files that the derived backuper refuses.
    /// </summary>
    public abstract class BasesBackuper
    {
        private readonly BasesBackuperArguments _arguments;

        protected BasesBackuper(BasesBackuperArguments arguments)
        {
            _arguments = arguments;
        }

        /// <summary>
        /// Returns the names of the files that were copied.
        /// </summary>
        public string[] Backup()
        {
            Directory.CreateDirectory(_arguments.BackupFolder);
            var fileNames = Directory.GetFiles(_arguments.BasesFolder)
                .Select(Path.GetFileName)
                .Where(ShouldFileBeProcessedCore)
                .OrderBy(name => name)
                .ToArray();
            foreach (var fileName in fileNames)
            {
                File.Copy(Path.Combine(_arguments.BasesFolder, fileName), Path.Combine(_arguments.BackupFolder, fileName), true);
            }

            return fileNames;
        }

        protected abstract bool ShouldFileBeProcessedCore(string fileName);
    }
}
