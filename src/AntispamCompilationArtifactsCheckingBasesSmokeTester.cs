using System.IO;
using Enterprise.Scanning.Antispam;
using Enterprise.Updater.Tasks;
using Enterprise.Updater.Tasks.UpdaterTransactions;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// <para>
	/// Проверяет, находится ли в каталоге с антиспам-базами файл db.fs.
	/// </para>
	/// <para>
	/// Данный файл входит в состав скомпилированных антиспам-баз.
	/// </para>
	/// </summary>
	public sealed class AntispamCompilationArtifactsCheckingBasesSmokeTester : IBasesSmokeTester, IAntispamCompilationArtifactsPresenceChecker
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="basesDirectory"> Каталог с антиспам-базами. </param>
		public AntispamCompilationArtifactsCheckingBasesSmokeTester(string basesDirectory)
		{
			// The directory must be non-empty; whether it exists is not checked here and only
			// affects the db.fs lookup.
			_basesDirectory = Enterprise.Common.Guard.GetNotEmpty(basesDirectory, nameof(basesDirectory));
		}

		/// <summary>
		/// Признак наличия в антиспам-базах артефактов компиляции.
		/// </summary>
		public bool IsDbFsPresent =>
			File.Exists(Path.Combine(_basesDirectory, "db.fs"))
		;

		/// <summary>
		/// Метод, вызываемый при проверке баз после их обновления.
		/// </summary>
		public void PerformBasesSmokeTest()
		{
			// Checks only that db.fs exists in the bases directory, not what it contains; an empty
			// or damaged file still passes.
			if (!IsDbFsPresent)
			{
				// Throwing here fails the smoke test after an update, so bases without this
				// compilation artifact are rejected.
				throw new AntispamCompilationArtifactsNotExistsException();
			}
		}

		private readonly string _basesDirectory;
	}
}
