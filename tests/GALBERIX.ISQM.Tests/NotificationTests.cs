/*
 * Checks the two recurring notification jobs end to end. A test makes components through the API
 * so that their owners get notifications, fires a job by hand through the recurring job manager,
 * then polls the mail folder or the database until the job's effect shows. One signed-in client
 * and one period are made per factory and shared by both tests through a cached task. Jobs run in
 * the background, so every check after a trigger waits through Poll instead of reading once.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Threading.Tasks;
using Dapper;
using GALBERIX.ISQM.Data;
using Hangfire;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// The two Hangfire jobs Startup schedules, NotificationEmailJob (one mail per user through the SMTP
    /// stand-in) and NotificationPurgeJob (deletes notifications past the retention days).
    /// </summary>
    public class NotificationTests : IClassFixture<IsqmFactory>
    {
        /// <summary>
        /// Owner IDs handed to Component. The email test expects one mail addressed to each of
        /// these two users, so they must be the IDs of the users SignIn creates.
        /// </summary>
        private const string AdaID = "3f2a6c1e-5b7d-4e8a-9c01-2d4e6f8a0b11", BenID = "8b1d4e7f-2c3a-4f5b-8d6e-7a9b0c1d2e22";
        private readonly IsqmFactory _factory;

        public NotificationTests(IsqmFactory factory) => _factory = factory;

        /// <summary>
        /// Keyed by factory and holding the task, not its result. A second caller awaits the same
        /// sign-in and period instead of making another. Being static, the cache outlives the test
        /// class instance that xUnit makes for each test.
        /// </summary>
        private static readonly Dictionary<IsqmFactory, Task<(HttpClient, string)>> Setups = new Dictionary<IsqmFactory, Task<(HttpClient, string)>>();

        /// <summary>Ada and Ben signed in (Ben's permission made by his first call) and a period, once per factory.</summary>
        private Task<(HttpClient Ada, string PeriodID)> Setup()
        {
            // Dictionary is not thread-safe, so reads and writes are locked. SetupOnce returns its
            // task at its first await, so the task is stored before sign-in finishes.
            lock (Setups)
                return Setups.TryGetValue(_factory, out var setup) ? setup : Setups[_factory] = SetupOnce();
        }

        private async Task<(HttpClient, string)> SetupOnce()
        {
            var ada = await _factory.SignIn("Ada");
            // Ben's client is used only for this one call and then dropped; only Ada's client is
            // kept for the tests.
            await (await _factory.SignIn("Ben")).GetJson("/GetCurrentUser");
            // The period runs from a year before today to a year after, so today always falls
            // inside it.
            var period = await ada.SendJson(HttpMethod.Post, "/api/EvaluationPeriod", new { Description = "Notified", StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddYears(1) });
            return (ada, (string)period["id"]);
        }

        /// <summary>A component made through the API; its owners are notified of it.</summary>
        private static async Task<string> Component(HttpClient ada, string periodID, string name, params string[] ownerIDs)
            => (string)(await ada.SendJson(HttpMethod.Post, "/api/Component", new { EvaluationPeriodID = periodID, Number = 1, Name = name, Owners = ownerIDs.Select((id, i) => new { UserID = id, IsPrimary = i == 0 }) }))["id"];

        /// <summary>
        /// Opens a scope only to resolve the connection string service. The connection is disposed
        /// once the query's task completes. Dapper opens a closed connection itself.
        /// </summary>
        private async Task<T> Sql<T>(Func<SqlConnection, Task<T>> query)
        {
            using var scope = _factory.Services.CreateScope();
            await using var connection = new SqlConnection(scope.ServiceProvider.GetRequiredService<IConnectionStringService>().GetApplicationConnectionString());
            return await query(connection);
        }

        /// <summary>
        /// Reads once, then up to 60 more times 500 ms apart, which is about 30 seconds at most. It
        /// returns the last value even when done never held, so the caller's assert shows what was
        /// really read.
        /// </summary>
        private static async Task<T> Poll<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            var value = await read();
            for (var i = 0; i < 60 && !done(value); i++)
            {
                await Task.Delay(500);
                value = await read();
            }
            return value;
        }

        [Fact]
        public async Task EmailJobSendsEachUserOneMailOfTheirUnsentNotificationsAndMarksThemSent()
        {
            var (ada, periodID) = await Setup();
            // Only the job IDs are compared, so this checks that exactly these two recurring jobs
            // exist.
            var jobs = _factory.Services.GetRequiredService<JobStorage>().GetConnection().GetRecurringJobs().Select(job => job.Id);
            Assert.Equal(new[] { "NotificationEmailJob", "NotificationPurgeJob" }, jobs.OrderBy(id => id));

            // A unique name marks this run's mails, because the mail folder can still hold files
            // from earlier tests or runs.
            var name = "Mailed-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await Component(ada, periodID, name, AdaID, BenID);
            // Files written before this moment are ignored. The two seconds allow for coarse file
            // timestamps and clock skew.
            var started = DateTime.UtcNow.AddSeconds(-2);
            // Trigger queues the job to run now instead of at its cron time. It runs on a
            // background worker, so the mails are polled for.
            _factory.Services.GetRequiredService<IRecurringJobManager>().Trigger("NotificationEmailJob");

            // Removes quoted-printable soft line breaks ("=" at a line end), so a name wrapped
            // across lines still matches.
            List<string> Mails() => Directory.Exists(IsqmFactory.MailDirectory) ? Directory.GetFiles(IsqmFactory.MailDirectory, "*.eml").Where(file => File.GetLastWriteTimeUtc(file) >= started)
                .Select(file => Regex.Replace(File.ReadAllText(file), "=\r?\n", "")).Where(mail => mail.Contains(name)).ToList() : new List<string>();
            // Waits for at least two mails. The next line then checks that there are exactly two.
            var mails = await Poll(() => Task.FromResult(Mails()), found => found.Count >= 2);
            Assert.Equal(2, mails.Count);
            Assert.Single(mails, mail => mail.Contains("ada.lindqvist@isqm.local"));
            Assert.Single(mails, mail => mail.Contains("ben.okafor@isqm.local"));
            // Counts unsent rows across the whole table, not just this test's. It passes only once
            // the job has sent every pending notification.
            Assert.Equal(0, await Poll(() => Sql(db => db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM UserNotification WHERE EmailSent = 0")), unsent => unsent == 0));
        }

        [Fact]
        public async Task PurgeJobDeletesOnlyNotificationsOlderThanTheRetentionDays()
        {
            var (ada, periodID) = await Setup();
            var old = await Component(ada, periodID, "Old", AdaID);
            var recent = await Component(ada, periodID, "Recent", AdaID);
            // Backdates only the Old component's notification to 91 days. The expected count of 1
            // also proves there is exactly one notification row for that item.
            Assert.Equal(1, await Sql(db => db.ExecuteAsync("UPDATE Notification SET CreatedDate = @date WHERE ItemID = @old", new { date = DateTime.UtcNow.AddDays(-91), old })));

            _factory.Services.GetRequiredService<IRecurringJobManager>().Trigger("NotificationPurgeJob");
            Assert.Equal(0, await Poll(() => Sql(db => db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Notification WHERE ItemID = @old", new { old })), count => count == 0));
            // Checked once, after the purge has been seen to finish, so a wrongly deleted recent
            // row would fail here.
            Assert.Equal(1, await Sql(db => db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Notification WHERE ItemID = @recent", new { recent })));
        }
    }
}
