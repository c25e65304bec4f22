/*
 * Runs four file kinds through upload, listing, download, soft delete, restore and hard delete
 * with one loop per test. Setup builds a period and a test and returns, for each kind, its
 * controller, upload address, parent id, blob container and whether it offers a batch delete.
 * Bytes are checked both through the download route and straight on disk, where BlobRoot holds one
 * folder per container with each file stored under its id. Upload returns the status code instead
 * of throwing, so rejections can be asserted too.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    public class FileTests : IClassFixture<IsqmFactory>
    {
        private const string Excel = "application/vnd.ms-excel";
        /// <summary>
        /// ISQM_BLOB_ROOT is used when set and not empty, otherwise an isqm-blobs folder in the
        /// temp path, and devstoreaccount1 is appended to either; for a temp path of /tmp/ that
        /// gives /tmp/isqm-blobs/devstoreaccount1.
        /// </summary>
        private static readonly string BlobRoot = Path.Combine(Environment.GetEnvironmentVariable("ISQM_BLOB_ROOT") is { Length: > 0 } root ? root : Path.Combine(Path.GetTempPath(), "isqm-blobs"), "devstoreaccount1");
        private readonly IsqmFactory _factory;

        public FileTests(IsqmFactory factory) => _factory = factory;

        /// <summary>Each file kind: its controller, upload address, parent id, blob container and whether it offers a batch delete.</summary>
        private async Task<(HttpClient, (string Kind, string Upload, string Parent, string Container, bool Batch)[])> Setup(string name)
        {
            var (c, _) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, name);
            var test = (string)(await c.Post("/api/Test/true", new { EvaluationPeriodID = period, Identifier = "TST-1", Name = "Walkthrough", Status = "NotStarted" }))["id"];
            var finding = Guid.NewGuid().ToString(); // remediation files keep only the id (ServiceStartTests uploads onto a real finding)
            // Process files take their parent in the path and the others in the query string; only
            // process and remediation files have Batch set.
            return (c, new[]
            {
                ("ProcessFile", $"/api/ProcessFile/upload/{process}", process, "process-files", true),
                ("TestFile", $"/api/TestFile?testID={test}", test, "test-files", false),
                ("RemediationFile", $"/api/RemediationFile?findingID={finding}", finding, "remediation-files", true),
                ("RemediationTestFile", $"/api/RemediationTestFile?findingID={finding}", finding, "remediation-test-files", false),
            });
        }

        private static async Task<int> Upload(HttpClient c, string url, string fileName, string content, string type = Excel)
        {
            var file = new ByteArrayContent(Encoding.UTF8.GetBytes(content));
            file.Headers.ContentType = new MediaTypeHeaderValue(type);
            // The file goes in a multipart form field named uploadedFile with the given name and
            // content type.
            return (int)(await c.PostAsync(url, new MultipartFormDataContent { { file, "uploadedFile", fileName } })).StatusCode;
        }

        /// <summary>
        /// The body is returned whatever the status, so a failed download shows up as a content
        /// mismatch.
        /// </summary>
        private static async Task<string> Download(HttpClient c, string url) => await (await c.GetAsync(url)).Content.ReadAsStringAsync();

        [Fact]
        public async Task FilesAreUploadedListedAndDownloadedWithTheirBytes()
        {
            var (c, kinds) = await Setup("Files");
            foreach (var (kind, upload, parent, container, _) in kinds)
            {
                Assert.Equal(204, await Upload(c, upload, "budget.xls", kind + " budget"));
                // The uppercase .XLS must be accepted like the lowercase one.
                Assert.Equal(204, await Upload(c, upload, "plan.XLS", kind + " plan")); // extensions in any case

                var files = await c.GetJson($"/api/{kind}/All/{parent}");
                // Names are listed without their extension, in upload order.
                Assert.Equal(new[] { "budget", "plan" }, files.Values("name"));
                // A file without a parentID field falls back to the parent itself and passes, so
                // only a wrong parentID fails.
                Assert.All(files, f => Assert.Equal(parent, (string)(f["parentID"] ?? parent)));
                var budget = (string)files.First(f => (string)f["name"] == "budget")["id"];
                Assert.Equal(kind + " budget", await Download(c, $"/api/{kind}/{budget}"));
                // The stored blob must hold exactly the uploaded text, under the container folder
                // and the file's id.
                Assert.Equal(kind + " budget", File.ReadAllText(Path.Combine(BlobRoot, container, budget)));
            }
        }

        [Fact]
        public async Task FilesAreSoftDeletedRestoredAndHardDeletedWithTheirBlobs()
        {
            var (c, kinds) = await Setup("Deletes");
            foreach (var (kind, upload, parent, container, batch) in kinds)
            {
                // A .txt file sent as text/plain is refused with 400, so only a and b are stored
                // for the steps below.
                Assert.Equal(400, await Upload(c, upload, "notes.txt", "text", "text/plain"));
                await Upload(c, upload, "a.xls", "a");
                await Upload(c, upload, "b.xls", "b");
                var ids = (await c.GetJson($"/api/{kind}/All/{parent}")).Values("id");

                // The trailing true is a soft delete: the file leaves the listing, but its blob
                // stays on disk.
                await c.SendJson(HttpMethod.Delete, $"/api/{kind}/{ids[0]}/true", null);
                Assert.Equal(new[] { ids[1] }, (await c.GetJson($"/api/{kind}/All/{parent}")).Values("id"));
                Assert.True(File.Exists(Path.Combine(BlobRoot, container, ids[0])));
                await c.Put($"/api/{kind}/Restore/{ids[0]}");
                // After the restore the listing matches the original ids in the original order.
                Assert.Equal(ids, (await c.GetJson($"/api/{kind}/All/{parent}")).Values("id"));

                if (batch)
                {
                    await c.SendJson(HttpMethod.Delete, $"/api/{kind}/{ids[1]}/true", null); // a soft-deleted file goes with the batch, blob and all
                    // With false both ids are hard-deleted in one call.
                    await c.SendJson(HttpMethod.Delete, $"/api/{kind}/BatchDelete/false", ids);
                }
                else
                    foreach (var id in ids)
                        await c.SendJson(HttpMethod.Delete, $"/api/{kind}/{id}/false", null);
                Assert.Empty(await c.GetJson($"/api/{kind}/All/{parent}"));
                // Hard deletes remove the blobs as well as the records.
                Assert.All(ids, id => Assert.False(File.Exists(Path.Combine(BlobRoot, container, id))));
                Assert.Equal(418, await c.Status(HttpMethod.Get, $"/api/{kind}/{ids[0]}"));
            }
        }
    }
}
