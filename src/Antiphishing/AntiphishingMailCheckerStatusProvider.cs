/*
 * Reports whether the antiphishing mail checker works by running a fixed stub message through it.
 * The stub is written into a new object-store object and checked with KSN disabled. Any Error
 * verdict, or any exception, counts as not normal. Exceptions are written to the support
 * information log instead of propagating, so callers only see a boolean.
 */
using Enterprise.Antiphishing.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using Enterprise.Common.Mailing;
using Enterprise.Common.Scanning;
using Enterprise.ObjectStore;
using Enterprise.Scanning.Antiphishing;
using System;
using System.IO;
using System.Text;

namespace BusinessRules.Antispam.Antiphishing
{
    public sealed class AntiphishingMailCheckerStatusProvider : IEngineStatusProvider
    {
        private readonly IAntiphishingMailChecker _antiphishingMailChecker;
        private readonly ISupportInformationLogger _supportInformationLogger;
        private readonly IObjectStore _objectStore;

        public AntiphishingMailCheckerStatusProvider(IAntiphishingMailChecker antiphishingMailChecker, IObjectStore objectStore, ISupportInformationLogger supportInformationLogger)
        {
            _antiphishingMailChecker = antiphishingMailChecker;
            _objectStore = objectStore;
            _supportInformationLogger = supportInformationLogger;
        }

        public bool CheckEngineIsInNormalMode()
        {
            // An exception handled by CriticalExceptionSafeHandle is logged with its full text
            // after a newline, then turned into false.
            return ExceptionHandling.CriticalExceptionSafeHandle(CheckStubMailToTestEngineFunctionality, exception =>
            {
                _supportInformationLogger.Log("Error during antiphishing mail checker workability testing: " + Environment.NewLine + exception);
                return false;
            });
        }

        private bool CheckStubMailToTestEngineFunctionality()
        {
            // Encoding.Unicode produces UTF-16 bytes. The same stub string is also passed as the
            // subject below.
            using (var memoryStream = new MemoryStream(Encoding.Unicode.GetBytes("www.clean.stub/cfr_heurap_always_segfault")))
            {
                using (var currentObject = _objectStore.CreateObject())
                {
                    // The stub content must be in the store object's stream before CheckMail runs,
                    // because the checker receives only the object's Id.
                    memoryStream.CarryAll(currentObject.Stream, 4096);
                    // Both KSN settings are off and the client address is the loopback address.
                    // This keeps the probe independent of cloud access, and the WMUF timeout is
                    // fixed at 10 seconds.
                    var stubMailParameters = new AntiphishingCheckMailParametersWithExternalExtractedMimeParts(
                        new[] {currentObject.Id},
                        EmptyArray<AntispamMessageAttachment>.Instance,
                        new AntiphishingCheckMailParameters("www.clean.stub/cfr_heurap_always_segfault", EmptyArray<string>.Instance, "127.0.0.1", new AntiphishingKsnSettings(false, false),
                            new WmufKsnSettings(false, TimeSpan.FromSeconds(10)), AntiphishingScanningType.AntiphishingAndWmufAtOnce, HeuristicMailScannerMode.LightweightScanning, true));

                    var result = _antiphishingMailChecker.CheckMail(stubMailParameters);

                    // Only an Error verdict fails the probe. A clean or detecting verdict still
                    // means the engine produced an answer.
                    return !result.HasWmufOrAntiphishingVerdict(AntiphishingScanVerdict.Error);
                }
            }
        }
    }
}
