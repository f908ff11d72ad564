/*
 * Exercises the file-backed storage end to end: a user's password, an experiment with its
 * protocol, asset and one session, a session log entry, and a license that should not install. The
 * first two tests share the single storage that TestStorage.Use creates and connects on its first
 * call, so each calls it before touching StorageDB. They add a Guid to each name so their records
 * never clash in that shared store. The license test builds its own provider in a new folder and
 * needs no storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LabBench.Interface;
using LabBench.Storage;
using LabBench.Storage.FileSystem;
using LabBench.Storage.Licensing;
using Xunit;

namespace LabBench.Tests.Storage
{
    public class FileStorageTests
    {
        [Fact]
        public void AUserWithAPasswordIsStoredAndChecked()
        {
            TestStorage.Use();
            var user = StorageDB.Users.Add("alice-" + System.Guid.NewGuid().ToString("N"));
            user.SetPassword("secret");

            var stored = StorageDB.Users.GetUser(user.Name);
            Assert.True(stored.PasswordProtected);
            Assert.True(stored.CheckPassword("secret"));
            Assert.False(stored.CheckPassword("guess"));
        }

        [Fact]
        public void AnExperimentWithASessionRoundTrips()
        {
            TestStorage.Use();
            var id = "exp" + System.Guid.NewGuid().ToString("N");
            var record = StorageDB.Experiments.Add(id, "An experiment", "<experiment/>", "<protocol/>",
                new Dictionary<string, string>() { { "image", "data" } });

            var sessions = StorageDB.GetSessionStorage(record);
            var session = sessions.Add("subject-1", "<session/>");
            // Update marks the session completed and replaces its XML, and the reads below check
            // both through a freshly fetched record.
            sessions.Update(session, true, "<session done='true'/>");

            var stored = StorageDB.Experiments.GetRecord(id);
            Assert.Equal("<protocol/>", StorageDB.Experiments.GetProtocol(stored));
            Assert.Equal("data", StorageDB.Experiments.GetAsset(stored, "image"));
            var storedSession = StorageDB.GetSessionStorage(stored).GetRecord("subject-1");
            Assert.True(storedSession.Completed);
            Assert.Equal("<session done='true'/>", StorageDB.GetSessionStorage(stored).GetSession(storedSession));

            // A log entry made in a zone other than UTC reads back at the time it was logged.
            var zone = Environment.GetEnvironmentVariable("TZ");
            // Setting TZ and clearing the cached zone data makes Local DateTime conversions use a
            // zone that is not UTC, so a log that lost the offset would read back a shifted time.
            Environment.SetEnvironmentVariable("TZ", "Europe/Copenhagen");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var time = new DateTime(2026, 6, 1, 12, 0, 0, DateTimeKind.Local);
                StorageDB.GetLog(session).Add(new LogEntry(time, LogLevel.Status, "started"));
                // Comparing in UTC checks the instant whatever Kind the log returns.
                Assert.Equal(time.ToUniversalTime(), StorageDB.GetLog(storedSession).GetEntries().Single().Time.ToUniversalTime());
            }
            finally
            {
                // Restores the caller's zone even when an assertion fails.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void AnUnsignedLicenseIsNotInstalled()
        {
            var provider = new LicenseProvider(TestFolder.Create(), "file:///nowhere/", KeyStore.PublicKey);
            provider.Initialize();

            // A License built from an identifier alone must be refused, and nothing may then be
            // retrievable under it.
            Assert.False(provider.Install(new License("DAQmx-1234")));
            Assert.False(provider.TryRetrieve("DAQmx-1234", out _));
        }
    }
}
