using System;
using System.Linq;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace Trinethra.Tests
{
    /// <summary>Collects what the suite's Logger writes (messages and exception texts) while the test runs.</summary>
    public sealed class LogCapture : IDisposable
    {
        private readonly MemoryAppender appender = new MemoryAppender();
        /// <summary>
        /// The repository of the assembly holding Logger, so the appender sees exactly what Logger
        /// writes.
        /// </summary>
        private readonly Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Dorvetec.Trinethra.Loging.Logger).Assembly);

        public LogCapture()
        {
            appender.ActivateOptions();
            hierarchy.Root.AddAppender(appender);
            // Level.All lets entries of every level reach the appender, whatever threshold is
            // configured.
            hierarchy.Root.Level = Level.All;
            hierarchy.Configured = true;
        }

        public string Text
        {
            get { return string.Join("\n", appender.GetEvents().Select(e => e.Level + " " + e.RenderedMessage + " " + e.GetExceptionString())); }
        }

        /// <summary>Waits (up to 30 s) until the log holds the text; returns whether it does.</summary>
        public bool WaitFor(string text)
        {
            // 300 × 100 ms gives the 30 s limit.
            for (int i = 0; i < 300 && !Text.Contains(text); i++)
            {
                Thread.Sleep(100);
            }
            return Text.Contains(text);
        }

        public void Dispose()
        {
            // Only the appender is removed; the root level and the Configured flag stay as set.
            hierarchy.Root.RemoveAppender(appender);
        }
    }
}
