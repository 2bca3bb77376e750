using System.Collections.Generic;
using System.Linq;
using Enterprise.Common.ExtensionAlgorithms;

namespace BusinessRules.Antispam.AddressMatching
{
	/// <summary>
	/// A list of e-mail addresses, compared without regard to case; an entry may be a mask with '*'.
	/// </summary>
	internal sealed class EmailAddressMasks
	{
		private readonly string[] _masks;

		public EmailAddressMasks(IEnumerable<string> masks)
		{
			_masks = masks.Where(mask => !string.IsNullOrWhiteSpace(mask)).ToArray();
		}

		public bool Matches(string address) =>
			!string.IsNullOrEmpty(address) && _masks.Any(address.Trim().MatchesMask);
	}
}
