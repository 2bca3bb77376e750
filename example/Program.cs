// The hosts' part, and no more: each command calls the entry point that its host would call, and
// prints what came back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BusinessRules.Antispam;
using Common.Emailing;
using InterceptorContext.Containers;
using InterceptorContext.MessageProperties;
using MimeKit;

/// <summary>
/// Builds one AntispamComponent per run from settings.json and the data folder beside the
/// executable, runs one command on it, and disposes it before reporting where the logs are.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Printed to standard error when there are no arguments or the command is unknown; both cases
    /// exit with 2.
    /// </summary>
    private const string Usage =
        "usage: scan FILE.eml... [--client IP] [--helo NAME] [--interceptor Smtp|Routing|OutboundTransport] [--internal]\n" +
        "       reputation QUARANTINE-ID | url URL | stats | selftest | bases DIR";

    /// <summary>
    /// Returns 0 after any known command.
    /// </summary>
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        var dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
        // The using block disposes the component, and with it the quarantine registry, before the
        // logs line is printed.
        using (var component = new AntispamComponent(Path.Combine(AppContext.BaseDirectory, "settings.json"), dataFolder))
        {
            switch (args[0])
            {
                case "scan":
                    Scan(component, args.Skip(1).ToArray());
                    break;
                case "reputation":
                    // The argument must parse as a Guid, the quarantine id of a deferred message.
                    Console.WriteLine(component.ContentReputationService.AnalyzeMessageContentReputation(Guid.Parse(args[1])));
                    break;
                case "url":
                    Console.WriteLine(component.AntiphishingScanner.ScanUrlWithWmufCheckerOnly(args[1]));
                    break;
                case "stats":
                    var statistics = component.ContentReputationStatisticsProvider.GetContentReputationStatistics();
                    Console.WriteLine($"Deferred today: {statistics.TotalDeferredMessagesCount}; waiting for rescan: {statistics.DeferredMessagesQueueLength}");
                    break;
                case "selftest":
                    Console.WriteLine(component.EngineStatusProvider.CheckEngineIsInNormalMode() ? "Antiphishing engine: normal mode" : "Antiphishing engine: NOT in normal mode");
                    break;
                case "bases":
                    Bases(component, args[1]);
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        // Reached only after a known command, because the usage paths return earlier.
        Console.WriteLine($"(logs in {Path.Combine(dataFolder, "logs")})");
        return 0;
    }

    private static void Scan(AntispamComponent component, string[] args)
    {
        // Returns the argument that follows the flag's first occurrence, or null if the flag is
        // absent or comes last. For example, with a.eml --helo mx.test, Option("--helo") is
        // "mx.test" and Option("--client") is null.
        string Option(string name) => Array.IndexOf(args, name) is var at && at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
        var options = new[] { "--client", "--helo", "--interceptor" };
        var files = args.Where((arg, i) => !arg.StartsWith("--") && (i == 0 || !options.Contains(args[i - 1])));

        foreach (var file in files)
        {
            // The interceptor stores the message, then asks about it by its content id.
            Guid contentId;
            // The stored object is disposed, which closes its stream, before the request that
            // names its id is sent.
            using (var stored = component.ObjectStore.CreateObject())
            using (var source = File.OpenRead(file))
            {
                source.CopyTo(stored.Stream);
                contentId = stored.Id;
            }

            // The file is parsed a second time to fill the property set the interceptor would
            // send.
            var message = MimeMessage.Load(file);
            // Recipients come from To and Cc only.
            var recipients = message.To.Mailboxes.Concat(message.Cc.Mailboxes).Select(mailbox => mailbox.Address).ToArray();
            var propertySet = new Dictionary<string, object>
            {
                ["MessageId"] = message.MessageId ?? string.Empty,
                ["Subject"] = message.Subject ?? string.Empty,
                ["From"] = message.From.Mailboxes.FirstOrDefault()?.Address ?? string.Empty,
                ["MimeHeaderFrom"] = message.From.ToString(),
                ["To"] = message.To.ToString(),
                ["Cc"] = message.Cc.ToString(),
                ["Recipients"] = recipients,
                ["SubmitTime"] = message.Date.UtcDateTime,
                ["Size"] = new FileInfo(file).Length,
                ["OriginalHeaders"] = message.Headers.Select(header => new MessageHeader { Name = header.Field, Value = header.Value }).ToArray(),
                ["SessionClientAddress"] = Option("--client") ?? "192.0.2.10",
                ["SessionHelloDomain"] = Option("--helo") ?? "mx.outside.test",
                ["InterceptorType"] = Enum.Parse<InterceptorType>(Option("--interceptor") ?? "Smtp"),
                ["IsInternalOrigin"] = args.Contains("--internal"),
            };

            var result = component.TransportProcessor.Process(new AntispamTransportProcessorRequest { PropertySet = propertySet, ContentId = contentId });

            Console.WriteLine($"{file}: {result.ProcessResult.FilterAction} (Kashell result {result.ProcessResult.KashellResult})");
            var changes = result.ChangedPropertySet.Properties;
            // Prints nothing when the result adds no NewHeaders.
            foreach (var header in changes.TryGetValue("NewHeaders", out var headers) ? (MessageHeader[])headers : new MessageHeader[0])
            {
                Console.WriteLine("  " + header);
            }

            // Shows the changed subject if processing set one, and otherwise the message's own
            // subject.
            Console.WriteLine("  Subject: " + (changes.TryGetValue("Subject", out var subject) ? subject : message.Subject));
            if (changes.TryGetValue("Scl", out var scl))
            {
                Console.WriteLine("  SCL: " + scl);
            }
        }
    }

    /// <summary>
    /// A failed smoke test is reported but does not stop the backup; the names that Backup returns
    /// are printed either way.
    /// </summary>
    private static void Bases(AntispamComponent component, string basesFolder)
    {
        try
        {
            component.CreateBasesSmokeTester(basesFolder).PerformBasesSmokeTest();
            Console.WriteLine("Smoke test passed: the compiled bases are present.");
        }
        catch (Exception exception)
        {
            Console.WriteLine("Smoke test failed: " + exception.Message);
        }

        Console.WriteLine("Backed up: " + string.Join(", ", component.CreateBasesBackuper(basesFolder).Backup()));
    }
}
