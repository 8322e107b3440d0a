/*
 * Checks that a DirectoryMonitor reports a created and a deleted file through ChangeEvent only
 * after a quiet period, and reports nothing once stopped. The handler runs on another thread, so
 * the list is locked on both sides, and a flag records any event that came too soon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace RangeProtocol.Tests
{
    public class DirectoryMonitorTests
    {
        [Fact]
        public void ChangeEventReportsCreatedAndDeletedAfterTheQuietPeriod()
        {
            var folder = Temp.Folder();
            var created = Path.Combine(folder, "new.mp4");
            var deleted = Path.Combine(folder, "old.mp4");
            File.WriteAllText(deleted, "");
            var events = new List<string>();
            // Until the changes below set it, the difference from MaxValue is negative, so any
            // event during the first second also counts as early.
            var changed = DateTime.MaxValue;
            var early = false;
            var monitor = new DirectoryMonitor(folder);
            monitor.ChangeEvent += (path, type) =>
            {
                lock (events) events.Add(type + " " + path);
                early |= DateTime.Now - changed < TimeSpan.FromMilliseconds(500);
            };
            try
            {
                monitor.Start();
                Thread.Sleep(1000);
                changed = DateTime.Now;
                File.WriteAllText(created, "");
                File.Delete(deleted);
                Thread.Sleep(3000);
                lock (events)
                {
                    // The two events may come in either order, and sorting puts "Created" before
                    // "Deleted".
                    events.Sort();
                    Assert.Equal(new[] {"Created " + created, "Deleted " + deleted}, events);
                }
                Assert.False(early);

                monitor.Stop();
                File.Delete(created);
                // This wait is longer than the quiet period, so an event for the deleted file
                // would have arrived by now if the monitor were still running.
                Thread.Sleep(3000);
                lock (events) Assert.Equal(2, events.Count);
            }
            finally
            {
                monitor.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
