/*
 * Adds Debug-level Write overloads to IComponentLogger that log an envelope or antispam scan
 * result under its quoted subject, putting the object's text on a new tab-indented line.
 */
using System;
using System.Diagnostics;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antispam;
using Exchange.Scanning.Antispam.Interfaces;

namespace BusinessRules.Antispam
{
	internal static class ComponentLoggerExtensions
	{
		/// <summary>
		/// Indent is a const, so declaring it below this field is harmless.
		/// </summary>
		private static readonly string NewLineAndIndent = Environment.NewLine + Indent;

		private const string Indent = "\t";

		public static void Write(this IComponentLogger logger, Envelope envelope, string subject)
		{
			var message = $"envelope created for '{subject}':{NewLineAndIndent}{envelope}";

			logger.Write(EventSeverity.Debug, message);
		}

		public static void Write(this IComponentLogger logger, AntispamScanResult antispamScanResult, string subject)
		{
			var message = $"antispam scan result for '{subject}': {NewLineAndIndent}{antispamScanResult}";

			logger.Write(EventSeverity.Debug, message);
		}
	}
}
