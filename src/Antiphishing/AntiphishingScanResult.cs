/*
 * Holds the outcome of one antiphishing scan: the mail checking result, the nullable bases issue
 * date and the scanning type used. All three values are set only in the constructor.
 */
using Enterprise.Scanning.Antiphishing;

using System;

namespace BusinessRules.Antispam.Antiphishing
{
    public sealed class AntiphishingScanResult
    {
        public AntiphishingScanResult(MailCheckingResult mailCheckingResult, DateTime? basesIssueDate, AntiphishingScanningType scanningType)
        {
            MailCheckingResult = mailCheckingResult;
            BasesIssueDate = basesIssueDate;
            ScanningType = scanningType;
        }

        public MailCheckingResult MailCheckingResult { get; private set; }

        public DateTime? BasesIssueDate { get; private set; }

        public AntiphishingScanningType ScanningType { get; private set; }
    }
}
