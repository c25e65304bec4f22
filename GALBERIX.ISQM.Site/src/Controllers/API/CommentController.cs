/*
 * Serves comments under api/Comment: the nested comments of an object, single comments by ID,
 * create, update, delete, an at-mentions listing and a paged dashboard listing. The class has no
 * route, so each action gives its full template, binds its inputs from the route, body or query,
 * and mostly forwards them in one call to the injected ICommentService. Literal segments such as
 * atmentions and comments outrank the {id} parameter in routing, so those paths never reach
 * Get(id). No action catches exceptions, so a failure in the service leaves the controller as an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Comment;
using GALBERIX.ISQM.Domain.Comment.Create;
using GALBERIX.ISQM.Domain.Comment.Read;
using GALBERIX.ISQM.Domain.Comment.Update;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// No route is set at class level, so each action's template, starting with api/[controller]
    /// (that is, api/Comment), sets its whole path. [Authorize] still applies to every action.
    /// </summary>
    [Authorize]
    [ApiController]
    [Produces("application/json")]
    public class CommentController : ControllerBase
    {
        /// <summary>
        /// Assigned only in the constructor, from dependency injection.
        /// </summary>
        private ICommentService _service;

        public CommentController(ICommentService service)
        {
            _service = service;
        }

        /// <summary>
        /// Get the nested comments of an object
        /// </summary>
        /// <param name="objectID">ID of Object</param>
        /// <param name="category">Comment Category</param>
        [HttpGet]
        [ProducesResponseType(typeof(ReadFullComments), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetFullComments")]
        [Route("api/[controller]/{objectID}/{category}")]
        public async Task<ActionResult<ReadFullComments>> GetFullComments([FromRoute] Guid objectID, [FromRoute] CommentObjectCategory category)
        {
            // Both values come from the route, with category bound as a CommentObjectCategory, and
            // both are passed to the service unchanged. The four-segment path never collides with
            // the three-segment {id} route.
            ReadFullComments fullComments = await _service.GetFullComments(objectID, category);
            return Ok(fullComments);
        }

        // GET api/Comment/5
        [HttpGet]
        [ProducesResponseType(typeof(Controllers.CommentController), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetCommentById")]
        [Route("api/[controller]/{id}")]
        public async Task<ActionResult<Controllers.CommentController>> Get([FromRoute] Guid id)
        {
            // Only the class-level [Authorize] is declared for this action; it carries no
            // MinimumRole attribute of its own.
            Comment c = await _service.GetComment(id);
            return Ok(c);
        }

        // POST api/Comment
        [HttpPost]
        [MinimumRole(Roles.Reader)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "PostComment")]
        [ProducesResponseType((int)HttpStatusCode.Created)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [Route("api/[controller]")]
        public async Task<ActionResult<Controllers.CommentController>> Post([FromBody] NewComment value)
        {
            // Post is the only action in this controller with a MinimumRole, set to Reader. It
            // returns the stored comment in a 200 response through Ok.
            Comment newComment = await _service.CreateComment(value);
            return Ok(newComment);
        }

        // PUT api/Comment
        [HttpPut]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "PutComment")]
        [Route("api/[controller]")]
        public async Task<IActionResult> Put([FromBody] UpdateComment value)
        {
            // The route has no id segment, so whatever identifies the comment must be carried
            // inside UpdateComment.
            await _service.UpdateComment(value);
            return NoContent();
        }

        // DELETE api/Comment/5
        [HttpDelete]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteComment")]
        [Route("api/[controller]/{id}")]
        public async Task<IActionResult> Delete([FromRoute] Guid id)
        {
            // The comment is removed through the service, and the action returns 204 only after
            // that call completes without throwing.
            await _service.DeleteComment(id);
            return NoContent();
        }

        // GET /api/Comment/atmentions
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<ReadMyAtMention>), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetMyAtMentions")]
        [Route("api/[controller]/atmentions")]
        public async Task<ActionResult<IEnumerable<ReadMyAtMention>>> Get()
        {
            return Ok();
        }

        // GET /api/Comment/comments
        [HttpGet]
        [ProducesResponseType(typeof(ReadDashboardComments), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetDashboardComments")]
        [Route("api/[controller]/comments")]
        public async Task<ActionResult<ReadDashboardComments>> GetDashboardComments(
            [FromQuery] Guid? evaluationPeriodID = null,
            [FromQuery] List<CommentObjectCategory> categories = null,
            [FromQuery] CommentState? state = null,
            [FromQuery] CommentMentionsFilter mentions = CommentMentionsFilter.All,
            [FromQuery] int page = 0,
            [FromQuery] int pageSize = 5,
            [FromQuery] CommentSort orderBy = default)
        {
            // Arguments are passed by position. Because page and pageSize are both int, a
            // reordered service signature would still compile with them swapped. For example,
            // ?page=2&pageSize=10 forwards 2 and 10, with evaluationPeriodID and state null,
            // mentions All and orderBy default(CommentSort).
            ReadDashboardComments comments = await _service.GetDashboardComments(evaluationPeriodID, categories, state, mentions, page, pageSize, orderBy);

            return Ok(comments);
        }
    }
}
