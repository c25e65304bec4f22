/*
 * Hosts the site in process for tests, giving each factory its own uniquely named database through
 * in-memory configuration and the Local environment. SignIn opens the sign-in page, follows the
 * link whose text contains the user name and returns a client that keeps the resulting session.
 * The HttpClient extensions send and read JSON and throw with the URL, status and body when a call
 * fails, so a failing step shows the server's answer in the test output. The repository root is
 * located once and also gives the mail folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// Hangfire keeps its job storage in a process-wide static, so test classes (each its own Site) run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALBERIX.ISQM.Tests
{
    /// <summary>
    /// The Site as Program starts it, in process, over HTTPS, with a fresh MariaDB database per test class.
    /// </summary>
    public class IsqmFactory : WebApplicationFactory<GALBERIX.ISQM.Site.Program>
    {
        /// <summary>
        /// Computed once per process by FindRepo, before any factory starts.
        /// </summary>
        public static readonly string Repo = FindRepo();

        /// <summary>
        /// Each factory instance gets its own name, "isqm_test_" plus the first 12 hex digits of a
        /// new Guid, e.g. isqm_test_3f2a9c1b7d4e.
        /// </summary>
        public string Database { get; } = "isqm_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public static string MailDirectory => Path.Combine(Repo, ".run", "mail");

        private static string FindRepo()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // The search walks up from the test binaries' folder; with no ISQM.sln above it,
            // Parent becomes null at the root and FullName throws.
            while (!File.Exists(Path.Combine(dir.FullName, "ISQM.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseEnvironment("Local");
            builder.UseContentRoot(Path.Combine(Repo, "GALBERIX.ISQM.Site", "src"));
            // Sources added here come after the host's defaults and so take precedence, which
            // points the site at this class's own database.
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Application:SQL:ApplicationDatabase"] = Database,
            }));
        }

        /// <summary>
        /// A client signed in through the identity stand-in's page as the given directory user.
        /// </summary>
        public async Task<HttpClient> SignIn(string userName = "Ada")
        {
            // Redirects are not followed, so the sign-in answer can be checked as a 302 below.
            var client = CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false });
            var page = await (await client.GetAsync("/MicrosoftIdentity/Account/SignIn")).Content.ReadAsStringAsync();
            // The first anchor whose text contains the user name wins, a substring match; if none
            // does, First throws.
            var link = Regex.Matches(page, "<a href=\"([^\"]+)\">([^<]+)</a>").First(m => m.Groups[2].Value.Contains(userName)).Groups[1].Value;
            // The href comes from HTML, so entities such as &amp; are decoded before the request.
            var signedIn = await client.GetAsync(WebUtility.HtmlDecode(link));
            if (signedIn.StatusCode != HttpStatusCode.Redirect)
                throw new InvalidOperationException("Sign-in failed: " + signedIn.StatusCode);
            return client;
        }
    }

    public static class HttpClientExtensions
    {
        public static async Task<JToken> GetJson(this HttpClient client, string url)
        {
            var response = await client.GetAsync(url);
            return await Read(response, url);
        }

        public static async Task<JToken> SendJson(this HttpClient client, HttpMethod method, string url, object body)
        {
            // A null body is serialized to the JSON text null, which the DELETE calls send.
            var request = new HttpRequestMessage(method, url) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json") };
            return await Read(await client.SendAsync(request), url);
        }

        private static async Task<JToken> Read(HttpResponseMessage response, string url)
        {
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"{url}: {(int)response.StatusCode} {text}");
            // An empty body, as on a 204, yields null rather than a parse error.
            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }
    }
}
