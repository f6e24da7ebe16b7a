// Stand-in for ManicTime, the host program: loads plug-ins as ManicTime does and asks their services about the
// active window, which each line on standard input names, as its tracker does.
using System;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime
{
    /// <summary>The host's entry point.</summary>
    public static class Program
    {
        /// <summary>Loads the plug-in DLLs named by <paramref name="args"/>, then answers each line
        /// <c>&lt;process name&gt; &lt;process id&gt;</c> with the status and document of that process.</summary>
        public static void Main(string[] args)
        {
            var registry = new ServiceRegistry();
            foreach (string path in args)
            {
                foreach (Type type in Assembly.LoadFrom(path).GetTypes())
                {
                    if (type.IsDefined(typeof(PluginAttribute), false))
                        Activator.CreateInstance(type, registry);
                }
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int processId;
                if (words.Length != 2 || !int.TryParse(words[1], out processId))
                {
                    Console.WriteLine("usage: <process name> <process id>, e.g. chrome 4242");
                    continue;
                }
                var process = new ActiveProcess { ProcessName = words[0], ProcessId = processId };
                var application = new ApplicationInfo { ProcessName = words[0], ProcessId = processId };
                // This stub passes IntPtr.Zero as the window handle, whereas ManicTime's tracker
                // gives the handle of the active window.
                ApplicationStatus? status = registry.GetAll<IApplicationStatusProvider>()
                    .Select(provider => provider.GetApplicationStatus(process, IntPtr.Zero))
                    .FirstOrDefault(answer => answer != null);
                DocumentInfo document = registry.GetAll<IDocumentRetreiver>()
                    .Select(retreiver => retreiver.GetDocument(application))
                    .FirstOrDefault(answer => answer != null);
                Console.WriteLine((status?.ToString() ?? "no status") + ", " + (document == null
                    ? "no document"
                    : string.Format("{0} document {1} in group {2}, title {3}", document.DocumentType,
                        document.DocumentName, document.DocumentGroupName, document.Title)));
            }
        }
    }
}
