// Replacement for the product's common library: only the members this component calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Enterprise.Common.Logging;
using Enterprise.Licensing;

namespace Enterprise.Common
{
    public static class Guard
    {
        public static void CheckInvariant(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void CheckFalse(bool condition, string message) => CheckInvariant(!condition, message);

        public static void CheckTrue<TException>(bool condition, Func<TException> exceptionFactory) where TException : Exception
        {
            if (!condition)
            {
                throw exceptionFactory();
            }
        }

        public static string GetNotEmpty(string value, string parameterName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("The value must not be empty.", parameterName);
            }

            return value;
        }
    }

    public static class AdvancedGuard
    {
        /// <summary>
        /// Takes an anonymous object such as <c>new { name }</c> and throws for the first of its
        /// properties that is null, naming it.
        /// </summary>
        public static void CheckValuesNotNull(object values)
        {
            foreach (var property in values.GetType().GetProperties())
            {
                if (property.GetValue(values) == null)
                {
                    throw new ArgumentNullException(property.Name);
                }
            }
        }
    }

    public static class ExceptionHandling
    {
        /// <summary>
        /// Runs the action and hands any non-critical exception to the handler; out-of-memory and
        /// thread-abort exceptions are critical and pass through.
        /// </summary>
        public static T CriticalExceptionSafeHandle<T>(Func<T> action, Func<Exception, T> handler)
        {
            try
            {
                return action();
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException || exception is ThreadAbortException))
            {
                return handler(exception);
            }
        }
    }

    public static class Actions
    {
        public static void DoNothing()
        {
        }

        public static void DoNothing<T>(T arg)
        {
        }
    }

    public static class Weak
    {
        /// <summary>
        /// Wraps the action so that its target is held by a weak reference: once the target is
        /// collected, calling the wrapper does nothing.
        /// </summary>
        public static Action Action(Action action)
        {
            if (action.Target == null)
            {
                return action;
            }

            var target = new WeakReference(action.Target);
            var method = action.Method;
            return () =>
            {
                var alive = target.Target;
                if (alive != null)
                {
                    method.Invoke(alive, null);
                }
            };
        }
    }

    public static class ObjectExtensions
    {
        public static T GetNotNull<T, TException>(this T value, Func<TException> exceptionFactory) where TException : Exception
        {
            if (value == null)
            {
                throw exceptionFactory();
            }

            return value;
        }
    }

    public static class StreamExtensions
    {
        public static void CarryAll(this Stream source, Stream destination, int bufferSize)
        {
            source.CopyTo(destination, bufferSize);
            destination.Flush();
        }
    }

    public static class SpecialBehaviourFileExistsChecker
    {
        public static bool DoesFileExistInProductBinaryDirectory(string fileName) =>
            File.Exists(Path.Combine(AppContext.BaseDirectory, fileName));
    }

    public sealed class InvalidEnumValueException : Exception
    {
        public InvalidEnumValueException(Enum value)
            : base($"Unexpected value '{value}' of {value.GetType().Name}.")
        {
        }
    }

    public sealed class ContractViolationException : Exception
    {
        public ContractViolationException(string message)
            : base(message)
        {
        }
    }

    public interface ICurrentTimeProvider
    {
        DateTime GetCurrentUtcTime();
    }

    public sealed class CurrentTimeProvider : ICurrentTimeProvider
    {
        public DateTime GetCurrentUtcTime() => DateTime.UtcNow;
    }

    /// <summary>
    /// Watches an operation and reports it when it runs longer than the limit.
    /// </summary>
    public interface IDeadlockWatcher
    {
        IDisposable Watch(string operationName);
    }

    public sealed class DeadlockWatcher : IDeadlockWatcher
    {
        private readonly TimeSpan _limit;
        private readonly IComponentLogger _logger;

        public DeadlockWatcher(TimeSpan limit, IComponentLogger logger)
        {
            _limit = limit;
            _logger = logger;
        }

        public IDisposable Watch(string operationName) =>
            new Timer(_ => _logger.Write(EventSeverity.Error, $"'{operationName}' has been running for more than {_limit}; it may be deadlocked."),
                null, _limit, Timeout.InfiniteTimeSpan);
    }

    public sealed class NotNullAttribute : Attribute { }

    public sealed class CanBeNullAttribute : Attribute { }

    public sealed class ItemNotNullAttribute : Attribute { }

    public sealed class NullIsOkAttribute : Attribute { }

    /// <summary>
    /// Tells which features the licence allows: updates, the cloud and other external services
    /// all need a functional licence.
    /// </summary>
    public sealed class ProductFeaturesFunctionalityChecker
    {
        private readonly ILicensingStatusProvider _licensingStatusProvider;

        public ProductFeaturesFunctionalityChecker(ILicensingStatusProvider licensingStatusProvider)
        {
            _licensingStatusProvider = licensingStatusProvider;
        }

        public bool IsFunctionalityWithUpdatesAllowed() => _licensingStatusProvider.GetLicensingStatusInfo().IsFunctional;

        public bool ShouldUseKsn(bool isKsnCloudTypeSelected, global::Configuration.SecurityForExchange.Antispam.BusinessRules.IAntispamAdvancedSettings2 advancedSettings) =>
            AreExternalServicesAllowed(isKsnCloudTypeSelected);

        public bool AreExternalServicesAllowed(bool isKsnCloudTypeSelected) =>
            isKsnCloudTypeSelected && IsFunctionalityWithUpdatesAllowed();
    }
}

namespace Enterprise.Common.Collections
{
    public static class EmptyArray<T>
    {
        public static readonly T[] Instance = new T[0];
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static string JoinToString<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);
    }
}

namespace Enterprise.Common.ExtensionAlgorithms
{
    public static class CommonAlgorithms
    {
        public static bool EqualsIgnoreCase(this string left, string right) =>
            string.Equals(left, right, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Compares without regard to case; a '*' in the mask stands for any run of characters.
        /// </summary>
        public static bool MatchesMask(this string value, string mask) =>
            value != null && Regex.IsMatch(value, "^" + Regex.Escape(mask.Trim()).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
    }
}

namespace Enterprise.Common.Utilities
{
    public static class EnumDescription
    {
        /// <summary>
        /// The value's [Description] text, or its name when it has none.
        /// </summary>
        public static string TryGet(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}

namespace Enterprise.Common.Kashell
{
    public enum KashellResult { Clean, IsBadFormat, Error, IsTagged }
}

namespace Enterprise.Common.Mailing
{
    public sealed class AntispamMessageAttachment
    {
    }

    public interface IEmailAddressListMatcher
    {
        bool AnyMatches(params string[] addresses);
    }
}

namespace Enterprise.Common.Scanning
{
    /// <summary>
    /// The engine self-test that the product's monitoring calls.
    /// </summary>
    public interface IEngineStatusProvider
    {
        bool CheckEngineIsInNormalMode();
    }
}
