/*
 * Round-trips the account, address range, management server and schedule lists through XMLLoader's
 * Save and Load using Configure.xml in the application base directory, and checks that Load leaves
 * the lists empty when that file is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Alririo.Tests
{
    public class XMLLoaderTests
    {
        static readonly string File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configure.xml");

        [Fact]
        public void SaveThenLoadGivesBackEveryList()
        {
            new XMLLoader.XMLLoader().Save(new List<string> { "root", "admin" }, new List<string> { "x", "admin" },
                new List<string> { "127.0.0.1", "127.0.1.1" }, new List<string> { "127.0.0.4", "127.0.1.9" }, "localhost",
                new List<string> { "ms1", "ms2" }, new List<string> { "127.0.0.1", "127.0.1.1" }, "3E", "9", "30");
            var loaded = new XMLLoader.XMLLoader();
            loaded.Load();
            Assert.Equal(new[] { "root", "admin" }, loaded.BMCaccount);
            Assert.Equal(new[] { "x", "admin" }, loaded.BMCpassword);
            Assert.Equal(new[] { "127.0.0.1", "127.0.1.1" }, loaded.IPstart);
            Assert.Equal(new[] { "127.0.0.4", "127.0.1.9" }, loaded.IPend);
            // Save takes a single root server string, yet Load returns it once per management
            // server, two entries here.
            Assert.Equal(new[] { "localhost", "localhost" }, loaded.RootMgntSVR);
            Assert.Equal(new[] { "ms1", "ms2" }, loaded.MgntSVR);
            Assert.Equal(new[] { "127.0.0.1", "127.0.1.1" }, loaded.MgntSVRIP);
            // The scheduling strings are saved as single values and come back as one-element
            // lists.
            Assert.Equal(new[] { "3E" }, loaded.SchedulingWeek);
            Assert.Equal(new[] { "9" }, loaded.SchedulingHour);
            Assert.Equal(new[] { "30" }, loaded.SchedulingMinute);
        }

        [Fact]
        public void MissingFileLeavesTheListsEmpty()
        {
            // The file the other test saves is removed first, so Load finds no file and must leave
            // the lists empty instead of throwing.
            System.IO.File.Delete(File);
            var loaded = new XMLLoader.XMLLoader();
            loaded.Load();
            Assert.Empty(loaded.BMCaccount);
            Assert.Empty(loaded.IPstart);
            Assert.Empty(loaded.SchedulingWeek);
        }
    }
}
