using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using WebSocketSharp;
using Xunit;

namespace Plugins.Socket.Tests
{
    /// <summary>The plug-in as the host loads it, with a browser connected to its server.</summary>
    public class LoadedPlugin : IDisposable
    {
        /// <summary>Initializes a new instance of the <see cref="LoadedPlugin"/> class.</summary>
        public LoadedPlugin()
        {
            Registry = new ServiceRegistry();
            // The instance is discarded, as the host also discards what Activator.CreateInstance
            // returns; the tests need only the services its constructor registers in Registry.
            new PluginRegistrator(Registry);
            Browser = new WebSocket("ws://localhost:9010/manictime");
            Browser.Connect();
        }

        /// <summary>The host's registry.</summary>
        public ServiceRegistry Registry { get; }

        /// <summary>A browser connected to the plug-in's server.</summary>
        public WebSocket Browser { get; }

        /// <summary>Closes the browser's connection.</summary>
        public void Dispose()
        {
            Browser.Close();
        }
    }

    /// <summary>Sends browser messages to the plug-in and asks its services, as ManicTime asks them.</summary>
    public class PluginTests : IClassFixture<LoadedPlugin>
    {
        private readonly LoadedPlugin _plugin;

        /// <summary>Initializes a new instance of the <see cref="PluginTests"/> class.</summary>
        public PluginTests(LoadedPlugin plugin)
        {
            _plugin = plugin;
        }

        /// <summary>Job 1 and 2: both services are registered, and a message is kept by its process id.</summary>
        [Fact]
        public void LoadAndReceive_MessageIsFoundByItsProcessId()
        {
            Send("{\"ProcessName\":\"firefox\",\"ProcessId\":101,\"Url\":\"https://example.org/\"}");

            // The lookup uses another process name, so only the id 101 can match the message.
            DocumentInfo document = Until(() => Document("someprocess", 101), found => found != null);
            Assert.Equal("https://example.org/", document.DocumentName);
        }

        /// <summary>Job 3: a message with only a URL is the "domain" document of its host, found by the mapped name.</summary>
        [Fact]
        public void Document_UrlOfMessageWithoutIdIsTheDomainDocumentOfMappedProcess()
        {
            // The message has no ProcessId, so it can be found only by name. The lookup asks for
            // "chrome" with id 4242, so the test expects the plug-in to map "GoogleChrome" to
            // "chrome" and to fall back to that name for an id it has not heard of.
            Send("{\"ProcessName\":\"GoogleChrome\",\"Url\":\"https://example.com/a\",\"Title\":\"A\"}");

            DocumentInfo document = Until(() => Document("chrome", 4242), found => found != null);
            Assert.Equal("domain", document.DocumentType);
            Assert.Equal("https://example.com/a", document.DocumentName);
            Assert.Equal("example.com", document.DocumentGroupName);
            Assert.Equal("A", document.Title);
        }

        /// <summary>Job 4: Private when the browser said so, else Normal.</summary>
        [Fact]
        public void Private_OnlyWhenTheBrowserSaidSo()
        {
            // 202 is sent before 201, so once 201 reads Private, 202 has been handled and its
            // false must give Normal. A process never heard of must also give Normal, not null.
            Send("{\"ProcessName\":\"opera\",\"ProcessId\":202,\"IsPrivate\":false}");
            Send("{\"ProcessName\":\"opera\",\"ProcessId\":201,\"IsPrivate\":true}");

            Assert.Equal(ApplicationStatus.Private, Until(() => Status("opera", 201), s => s == ApplicationStatus.Private));
            Assert.Equal(ApplicationStatus.Normal, Status("opera", 202));
            Assert.Equal(ApplicationStatus.Normal, Status("unheard", 203));
        }

        /// <summary>The process id wins over the name, which serves the other ids.</summary>
        [Fact]
        public void ProcessIdWinsOverName()
        {
            // The id message goes first. Waiting on 302, which only the later name message can
            // answer, ensures both are handled; 301 must still give its own URL, not the newer one
            // sent for the name.
            Send("{\"ProcessName\":\"vivaldi\",\"ProcessId\":301,\"Url\":\"https://by-id.example/\"}");
            Send("{\"ProcessName\":\"vivaldi\",\"Url\":\"https://by-name.example/\"}");

            Assert.Equal("https://by-name.example/",
                Until(() => Document("vivaldi", 302), found => found != null).DocumentName);
            Assert.Equal("https://by-id.example/", Document("vivaldi", 301).DocumentName);
        }

        /// <summary>"website" groups by host, "file" by file name; a name and group that are given are kept.</summary>
        [Fact]
        public void TypedDocuments_AreGroupedByTheirType()
        {
            Send("{\"ProcessId\":401,\"DocumentType\":\"website\",\"Document\":\"https://www.example.net/page\"}");
            Send("{\"ProcessId\":402,\"DocumentType\":\"file\",\"Document\":\"/home/u/notes.txt\"}");
            // This message gives DocumentName and DocumentGroup, which must replace the name and
            // group derived from Document.
            Send("{\"ProcessId\":403,\"DocumentType\":\"file\",\"Document\":\"/home/u/a.txt\","
                + "\"DocumentName\":\"Report\",\"DocumentGroup\":\"Work\"}");

            // The lookups use process names that no message carried, so they match by id only.
            // Waiting on 403, sent last, also covers 401 and 402.
            DocumentInfo given = Until(() => Document("word", 403), found => found != null);
            Assert.Equal("Report", given.DocumentName);
            Assert.Equal("Work", given.DocumentGroupName);
            // The host keeps its www prefix as the group; for a file, /home/u/notes.txt is grouped
            // as notes.txt.
            Assert.Equal("www.example.net", Document("firefox", 401).DocumentGroupName);
            DocumentInfo file = Document("notepad", 402);
            Assert.Equal("/home/u/notes.txt", file.DocumentName);
            Assert.Equal("notes.txt", file.DocumentGroupName);
        }

        /// <summary>No document for a message with neither URL nor type, nor for a process nothing was heard of.</summary>
        [Fact]
        public void NoDocument_WithoutUrlOrType_OrForAnUnheardProcess()
        {
            Send("{\"ProcessName\":\"safari\",\"ProcessId\":501,\"IsPrivate\":true}");

            // The message carries only IsPrivate, so waiting for Private proves it was handled
            // before the test asserts that it gave no document.
            Until(() => Status("safari", 501), s => s == ApplicationStatus.Private);
            Assert.Null(Document("safari", 501));
            Assert.Null(Document("unheard", 502));
        }

        /// <summary>A second server, while the first holds port 9010, listens on 9011.</summary>
        [Fact]
        public void SecondServer_ListensOnTheNextPort()
        {
            // The object is not kept, so its constructor must start listening. The fixture's
            // server already holds 9010, so this one is expected on 9011. Its message must reach
            // the retriever in the fixture's registry, so the test expects both servers to feed
            // one store.
            new DocumentSocketServer();
            var browser = new WebSocket("ws://localhost:9011/manictime");
            browser.Connect();
            browser.Send("{\"ProcessName\":\"edge\",\"ProcessId\":601,\"Url\":\"https://example.edu/\"}");

            Assert.NotNull(Until(() => Document("edge", 601), found => found != null));
            browser.Close();
        }

        private void Send(string json)
        {
            _plugin.Browser.Send(json);
        }

        private DocumentInfo Document(string processName, int processId)
        {
            // Single throws unless exactly one retriever is registered, which is how the first
            // test checks registration.
            return _plugin.Registry.GetAll<IDocumentRetreiver>().Single()
                .GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId });
        }

        private ApplicationStatus? Status(string processName, int processId)
        {
            // Passes IntPtr.Zero as the window handle; Single again demands exactly one provider.
            return _plugin.Registry.GetAll<IApplicationStatusProvider>().Single()
                .GetApplicationStatus(new ActiveProcess { ProcessName = processName, ProcessId = processId }, IntPtr.Zero);
        }

        /// <summary>Asks again until the answer is done, for ten seconds at the most.</summary>
        private static T Until<T>(Func<T> ask, Func<T, bool> done)
        {
            // ask runs at least once, then again every 20 ms until done accepts the answer or ten
            // seconds pass, which is about 500 tries. The last answer is returned even when it is
            // not done, so a timeout surfaces as the caller's assertion failing on it.
            var clock = Stopwatch.StartNew();
            T answer = ask();
            while (!done(answer) && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
                answer = ask();
            }
            return answer;
        }
    }
}
