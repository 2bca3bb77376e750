using System;
using System.Collections.Generic;

namespace BusinessRules.Antispam
{
	/// <summary>
	/// The component's own section of the settings file: what the start needs beside the product's
	/// subsets.
	/// </summary>
	public sealed class AntispamComponentSettings
	{
		/// <summary>
		/// This server's name; statistics are kept under it.
		/// </summary>
		public string ServerName { get; set; }

		public string[] AcceptedDomains { get; set; }

		public bool IsSilentOutboundAntispamDetectionEnabled { get; set; }

		/// <summary>
		/// The header that the product's own messages carry, and its signature value; such messages
		/// are not scanned.
		/// </summary>
		public string SignatureHeaderName { get; set; }

		public string SignatureHeaderValue { get; set; }

		/// <summary>
		/// The directory's groups and distribution lists by object GUID, with their members'
		/// addresses.
		/// </summary>
		public Dictionary<Guid, string[]> DirectoryGroups { get; set; }
	}
}
