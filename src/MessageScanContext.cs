/*
 * Holds the per-message state of an antispam scan: the message, its scan result, scanning time and
 * a subject snapshot, plus a settable filter action and backup flag. The original store object
 * loads lazily and is released by Dispose; subclasses supply verdict, confidence and backup
 * metadata. An extension method folds quarantine origin, routing interception and verdict into one
 * check.
 */
using System;
using BackupServices.ClientFacade;
using Enterprise.ObjectStore;
using InterceptorContext;

namespace BusinessRules.Antispam
{
	public abstract class MessageScanContext<TMessage, TScanResult> : Scanning.IMessageScanContext<TMessage, TScanResult>, IDisposable
		where TMessage : class, IMessage
	{
		private IStoreObject _content;
		private readonly Func<IStoreObject> _getContent;

		protected MessageScanContext(TMessage message, TScanResult scanResult, Func<IStoreObject> getContent,
			TimeSpan scanningTime)
		{
			Message = message;
			ScanResult = scanResult;
			VerdictName = string.Empty;
			_getContent = getContent;
			ScanningTime = scanningTime;

			// Read once here, so OriginalSubject keeps the subject as it was at construction.
			OriginalSubject = message.Subject;
		}

		public TMessage Message { get; }

		public string OriginalSubject { get; }

		public TScanResult ScanResult { get; }

		public string VerdictName { get; }

		/// <summary>
		/// The loader runs on first access; if it returns null, each later access calls it again.
		/// </summary>
		public IStoreObject OriginalStoreObject => _content ?? (_content = _getContent());

		public TimeSpan ScanningTime { get; }

		public FilterAction FilterAction { get; set; }
		public bool WasBackuped { get; set; }

		public void Dispose()
		{
			// Disposes the content only if it was loaded; if it never was, nothing happens.
			_content?.Dispose();
		}

		public abstract AntispamVerdict GetAntispamVerdict();
		public abstract int GetSpamConfidenceLevel();
		public abstract string GetScanResultStringForBackup();
		public abstract DateTime? GetDatabasesDateForBackup(IAntispamConfigurationProvider antispamConfigurationProvider);
		public abstract QuarantineBackupMetadata.MetadataSource GetMetadataSourceForBackup();

		public override string ToString()
		{
			return $"Message: {Message}, ScanResult: {ScanResult}, WasBackuped: {WasBackuped}, ScanningTime: {ScanningTime}, FilterAction: {FilterAction}, OriginalSubject: {OriginalSubject}";
		}
	}

	public static class MessageScanContextExtension
	{
		public static bool MessageIsNotFromQuarantineAndHasDetectOnRouting<TMessage, TScanResult>(
			this MessageScanContext<TMessage, TScanResult> scanContext)
			where TMessage : class, IAntispamTransportMessage
		{
			// The verdict is computed before the other checks; the result is true only for
			// non-quarantine Routing messages judged Spam or Phishing.
			var antispamVerdict = scanContext.GetAntispamVerdict();
			return !scanContext.Message.IsMessageFromQuarantine &&
				   scanContext.Message.InterceptorType == InterceptorContext.MessageProperties.InterceptorType.Routing &&
				   (antispamVerdict == AntispamVerdict.Spam || antispamVerdict == AntispamVerdict.Phishing);
		}
	}
}
