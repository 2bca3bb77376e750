using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using BusinessRules.Antispam.PreprocessFilters;
using Common.Emailing;
using InterceptorContext;
using InterceptorContext.Containers;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antispam.Tests
{
	/// <summary>
	/// The component as the start builds it, from the shipped settings (edited first where a test
	/// says so) and a data folder of its own. Tests begin behind the licence check: BehindLicence is
	/// the transport processor over the same parts without the licence filter.
	/// </summary>
	internal sealed class TestComponent : IDisposable
	{
		/// <summary>
		/// The standard test line that every antispam engine reports as spam.
		/// </summary>
		public const string Gtube = "XJS*C4JDBQADN1.NSBN3*2IDNEN*GTUBE-STANDARD-ANTI-UBE-TEST-EMAIL*C.34X";

		private readonly string _folder = Path.Combine(Path.GetTempPath(), "antispam-tests", Guid.NewGuid().ToString("N"));

		public TestComponent(Action<JsonNode> editSettings = null)
		{
			Directory.CreateDirectory(_folder);
			var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
			editSettings?.Invoke(settings);
			var settingsFile = Path.Combine(_folder, "settings.json");
			File.WriteAllText(settingsFile, settings.ToJsonString());

			Component = new AntispamComponent(settingsFile, DataFolder);
			BehindLicence = Component.CreateTransportProcessor(Component.CommonFilters.Where(filter => !(filter is LicenseBasedFilter)).ToArray());
		}

		public AntispamComponent Component { get; }

		public IAntispamTransportProcessor BehindLicence { get; }

		public string DataFolder => Path.Combine(_folder, "data");

		/// <summary>
		/// Changes a subset the way the configuration service does: the update replaces it and
		/// raises its updated event.
		/// </summary>
		public void Change<TSubset, TClass>(Action<TClass> change) where TClass : TSubset
		{
			var subset = (TClass)Component.Configuration.Load<TSubset>();
			change(subset);
			Component.Configuration.Update<TSubset>(subset);
		}

		/// <summary>
		/// Stores a message from sender@outside.test to user@example.test with the given body and
		/// hands it to the processor as the SMTP interceptor does; the edit may change any property.
		/// </summary>
		public Scanned Scan(string body, Action<Dictionary<string, object>> edit = null, IAntispamTransportProcessor processor = null)
		{
			var properties = new Dictionary<string, object>
			{
				["MessageId"] = "<" + Guid.NewGuid() + "@outside.test>",
				["Subject"] = "Test",
				["From"] = "sender@outside.test",
				["To"] = "user@example.test",
				["Recipients"] = new[] { "user@example.test" },
				["SessionClientAddress"] = "192.0.2.10",
				["SessionHelloDomain"] = "mx.outside.test",
				["InterceptorType"] = InterceptorType.Smtp,
			};
			edit?.Invoke(properties);

			var mime = $"From: {properties["From"]}\r\nTo: {string.Join(", ", (string[])properties["Recipients"])}\r\nSubject: {properties["Subject"]}\r\n" +
				$"Message-ID: {properties["MessageId"]}\r\nContent-Type: {(body.Contains("<a ") ? "text/html" : "text/plain")}\r\n\r\n{body}\r\n";
			properties["Size"] = (long)mime.Length;

			Guid contentId;
			using (var stored = Component.ObjectStore.CreateObject())
			{
				stored.Stream.Write(Encoding.UTF8.GetBytes(mime));
				contentId = stored.Id;
			}

			var result = (processor ?? BehindLicence).Process(new AntispamTransportProcessorRequest { PropertySet = properties, ContentId = contentId });
			return new Scanned(result, properties, contentId);
		}

		public string ReadLog(string name = "antispam.log")
		{
			var path = Path.Combine(DataFolder, "logs", name);
			return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		}

		public void Dispose()
		{
			Component.Dispose();
			Directory.Delete(_folder, true);
		}
	}

	internal sealed class Scanned
	{
		public Scanned(AntispamTransportProcessorResult result, Dictionary<string, object> properties, Guid contentId)
		{
			Result = result.ProcessResult;
			Properties = properties;
			ContentId = contentId;
			var changes = result.ChangedPropertySet.Properties;
			Headers = changes.TryGetValue("NewHeaders", out var headers) ? (MessageHeader[])headers : new MessageHeader[0];
			Subject = changes.TryGetValue("Subject", out var subject) ? (string)subject : (string)properties["Subject"];
			Scl = changes.TryGetValue("Scl", out var scl) ? (int?)scl : null;
		}

		public ProcessResult Result { get; }

		public Dictionary<string, object> Properties { get; }

		public Guid ContentId { get; }

		public MessageHeader[] Headers { get; }

		public string Subject { get; }

		public int? Scl { get; }

		/// <summary>
		/// The value of the last added header of that name, or null.
		/// </summary>
		public string Header(string name) => Headers.LastOrDefault(header => header.Name == name)?.Value;
	}
}
