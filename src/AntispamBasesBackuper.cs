using System;
using Enterprise.Updater.Tasks.UpdaterTransactions;

namespace BusinessRules.Antispam
{
	public sealed class AntispamBasesBackuper : BasesBackuper
	{
		public AntispamBasesBackuper(BasesBackuperArguments arguments)
			: base(arguments)
		{
		}

		/// <summary>
		/// Returns false for files that must stay out of the backup taken during an update. Names
		/// are compared case-insensitively, and the second rule uses a prefix, so any name
		/// beginning with "db.fsa" is skipped too.
		/// </summary>
		protected override bool ShouldFileBeProcessedCore(string fileName)
		{
			// bug 174867 - Files [cytazoData.xml, db.fsa] should be excluded from backuping during update
			return
				!fileName.Equals("ksndata.xml", StringComparison.OrdinalIgnoreCase)
				&& !fileName.StartsWith("db.fsa", StringComparison.OrdinalIgnoreCase);
		}
	}
}
