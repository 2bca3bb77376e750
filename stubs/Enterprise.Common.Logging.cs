// Replacement for the product's logging library: only the members this component calls. Every logger
// appends lines to a log file; the Windows event log is a plain stand-in that does the same.
using System;
using System.IO;
using System.Threading;
using Enterprise.Common.Logging.ExecutionContext;

namespace Enterprise.Common.Logging
{
    public enum EventSeverity { Debug, Information, Error, AlertDetect }

    public interface IComponentLogger
    {
        void Write(EventSeverity severity, object message);
        void WriteInformation(string message);
        void WriteException(Exception exception);
    }

    public interface IComponentLogger<TEvent>
    {
        void Write(TEvent eventType);
        void Write(string message, TEvent eventType);
    }

    public interface ISupportInformationLogger
    {
        void Log(string message);
    }

    public interface IEventLogLogger
    {
        void Write(string message, EventSeverity severity, string category, int eventId);
    }

    /// <summary>
    /// Appends time-stamped lines to a file, one writer at a time.
    /// </summary>
    public sealed class LogFile
    {
        private static readonly object Lock = new object();

        public LogFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void WriteLine(string category, string text)
        {
            var contentId = ExecutionContextSetter.CurrentContentId;
            var line = $"{DateTime.UtcNow:O} [{category}]{(contentId == Guid.Empty ? "" : " {" + contentId + "}")} {text}{Environment.NewLine}";
            lock (Lock)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
                File.AppendAllText(Path, line);
            }
        }
    }

    public sealed class ComponentLogger : IComponentLogger, ISupportInformationLogger
    {
        private readonly LogFile _file;
        private readonly string _category;

        public ComponentLogger(LogFile file, string category)
        {
            _file = file;
            _category = category;
        }

        public void Write(EventSeverity severity, object message) => _file.WriteLine(_category, $"{severity}: {message}");

        public void WriteInformation(string message) => Write(EventSeverity.Information, message);

        public void WriteException(Exception exception) => Write(EventSeverity.Error, exception);

        public void Log(string message) => Write(EventSeverity.Information, message);
    }

    /// <summary>
    /// Writes each event by name, with its message or data when there is one.
    /// </summary>
    public sealed class ComponentLogger<TEvent> : IComponentLogger<TEvent>, Reactive.IReactiveEventPublisher<TEvent>
    {
        private readonly LogFile _file;
        private readonly string _category;

        public ComponentLogger(LogFile file, string category)
        {
            _file = file;
            _category = category;
        }

        public void Write(TEvent eventType) => _file.WriteLine(_category, eventType.ToString());

        public void Write(string message, TEvent eventType) => _file.WriteLine(_category, $"{eventType}: {message}");

        public void Publish(TEvent eventType, object data) => Write(data?.ToString(), eventType);
    }

    /// <summary>
    /// Plain stand-in for the Windows event log: each entry becomes a line of the file.
    /// </summary>
    public sealed class EventLogStandIn : IEventLogLogger
    {
        private readonly LogFile _file;

        public EventLogStandIn(LogFile file)
        {
            _file = file;
        }

        public void Write(string message, EventSeverity severity, string category, int eventId) =>
            _file.WriteLine(category, $"{severity} {eventId}: {message}");
    }
}

namespace Enterprise.Common.Logging.Reactive
{
    public interface IReactiveEventPublisher<TEvent>
    {
        void Publish(TEvent eventType, object data);
    }
}

namespace Enterprise.Common.Logging.ExecutionContext
{
    /// <summary>
    /// Marks the work that follows, on this flow of execution, as done for one message, so that
    /// log lines name it.
    /// </summary>
    public interface IExecutionContextSetter
    {
        IDisposable SetContentId(Guid contentId);
    }

    public sealed class ExecutionContextSetter : IExecutionContextSetter
    {
        private static readonly AsyncLocal<Guid> Current = new AsyncLocal<Guid>();

        public static Guid CurrentContentId => Current.Value;

        public IDisposable SetContentId(Guid contentId)
        {
            var previous = Current.Value;
            Current.Value = contentId;
            return new Restorer(() => Current.Value = previous);
        }

        private sealed class Restorer : IDisposable
        {
            private readonly Action _restore;

            public Restorer(Action restore)
            {
                _restore = restore;
            }

            public void Dispose() => _restore();
        }
    }
}
