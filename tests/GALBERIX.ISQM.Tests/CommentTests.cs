/*
 * Drives the comment and reply API end to end on one risk, with c posting as Ada (the thread's
 * userID and author names prove it) and ben reading his mentions feed. Ada posts a comment that
 * mentions Ben, a reply to it that also mentions Ben, and a second comment with no mentions. The
 * test then reads them back three ways: the threaded view per object, the paged period listing and
 * Ben's mentions filter. Edits then clear both mentions and deletes remove the first comment and
 * its reply, so every later assertion counts on the items posted before it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GALBERIX.ISQM.Tests
{
    public class CommentTests : IClassFixture<IsqmFactory>
    {
        private readonly IsqmFactory _factory;

        public CommentTests(IsqmFactory factory) => _factory = factory;

        [Fact]
        public async Task CommentsAndRepliesWithMentionsAreThreadedListedAndEdited()
        {
            var (c, ben) = await ItemSetup.SignIn(_factory);
            var (period, _, process, _) = await ItemSetup.Period(c, "Comments");
            var risk = (string)(await c.Post("/api/Risk", ItemSetup.Risk(period, process, "Fraud", "RSK-1")))["id"];
            var suggestions = JArray.Parse(await (await c.GetAsync("/api/ApplicationPermission/AtMentionSuggestions")).Content.ReadAsStringAsync());
            // Assert.Equal compares sequences element by element, so the suggestions must be
            // exactly these two ids, Ada before Ben.
            Assert.Equal(new[] { ItemSetup.Ada, ItemSetup.Ben }, suggestions.Values("id"));

            var comment = await c.Post("/api/Comment", new { Content = "Please check @Ben", ObjectID = risk, Category = "Risk", AtMentions = new[] { ItemSetup.Ben } });
            var reply = await c.Post("/api/Reply", new { ParentCommentID = comment["id"], ObjectID = risk, Content = "Done", AtMentions = new[] { ItemSetup.Ben } });
            await c.Post("/api/Comment", new { Content = "Second thought", ObjectID = risk, Category = "Risk", AtMentions = new string[0] });

            var thread = await c.GetJson($"/api/Comment/{risk}/Risk");
            // Only the two top-level comments are listed here, in posting order; the reply does
            // not appear as a comment of its own but nested under its parent.
            Assert.Equal(new[] { "Please check @Ben", "Second thought" }, thread["comments"].Values("content"));
            var first = thread["comments"].First(x => (string)x["id"] == (string)comment["id"]);
            Assert.Equal(ItemSetup.Ben, (string)first["atMentions"].Single());
            Assert.Equal("Done", (string)first["replies"].Single()["content"]);
            // Comparing one tuple checks the thread's title and owner and both author names in a
            // single assertion.
            Assert.Equal(("Risk", ItemSetup.Ada, "Lindqvist, Ada", "Lindqvist, Ada"), ((string)thread["title"], (string)thread["userID"], (string)first["userName"], (string)first["replies"][0]["userName"]));

            // Ben's feed filtered to mentions holds the reply and the first comment, both of which
            // name him, and not the second comment, which has an empty AtMentions.
            var mentioned = await ben.GetJson($"/api/Comment/comments?evaluationPeriodID={period}&mentions=Mentioned&page=0");
            Assert.Equal(new[] { "Done", "Please check @Ben" }, mentioned["comments"].Values("content"));
            Assert.Equal("Fraud", (string)mentioned["comments"][0]["objectName"]);
            // The total of 3 counts the reply along with both comments.
            Assert.Equal(3, (int)(await c.GetJson($"/api/Comment/comments?evaluationPeriodID={period}&page=0"))["totalCount"]);
            // Pages are numbered from 0, so with two items per page, page 1 holds only the third
            // of the three items, which is the first comment.
            Assert.Equal(new[] { "Please check @Ben" }, (await c.GetJson($"/api/Comment/comments?evaluationPeriodID={period}&page=1&pageSize=2"))["comments"].Values("content"));

            await c.Put("/api/Reply", new { ID = reply["id"], Content = "Done, see file", AtMentions = new string[0] });
            // The edit resends the original PostedOn with the new state and content, and the empty
            // AtMentions drops Ben from the comment.
            await c.Put("/api/Comment", new { ID = comment["id"], State = "Resolved", Content = "Please check", ObjectID = risk, Category = "Risk", AtMentions = new string[0], PostedOn = comment["postedOn"] });
            var edited = await c.GetJson($"/api/Comment/{comment["id"]}");
            Assert.Equal(("Resolved", "Please check", ItemSetup.Ada), ((string)edited["state"], (string)edited["content"], (string)edited["userID"]));
            Assert.Equal("Done, see file", (string)(await c.GetJson($"/api/Reply/{reply["id"]}"))["content"]);
            // Both edits sent empty AtMentions, so nothing in the period mentions Ben any more and
            // his feed is empty.
            Assert.Empty((await ben.GetJson($"/api/Comment/comments?evaluationPeriodID={period}&mentions=Mentioned&page=0"))["comments"]);

            // The reply is deleted first, then its parent comment.
            await c.SendJson(HttpMethod.Delete, $"/api/Reply/{reply["id"]}", null);
            await c.SendJson(HttpMethod.Delete, $"/api/Comment/{comment["id"]}", null);
            Assert.Equal(new[] { "Second thought" }, (await c.GetJson($"/api/Comment/{risk}/Risk"))["comments"].Values("content"));
            // After deletion, a get on either id is expected to answer status 418.
            Assert.Equal(418, await c.Status(HttpMethod.Get, $"/api/Comment/{comment["id"]}"));
            Assert.Equal(418, await c.Status(HttpMethod.Get, $"/api/Reply/{reply["id"]}"));
        }
    }
}
