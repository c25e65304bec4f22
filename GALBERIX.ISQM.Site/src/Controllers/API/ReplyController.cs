/*
 * Exposes create, read, update and delete endpoints for replies at api/Reply, each forwarding to
 * the injected ICommentService. There is no class-level route, so every action declares its own
 * full route, two of them carrying the id segment. The class-level Authorize attribute requires an
 * authenticated user; only Post adds a role gate, Reader, while Get, Put and Delete rely on
 * authentication alone.
 */
using System;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain.Comment;
using Microsoft.AspNetCore.Mvc;
using GALBERIX.ISQM.Logic;
using Microsoft.Extensions.Configuration;
using GALBERIX.ISQM.Domain.Comment.Create;
using GALBERIX.ISQM.Domain.Comment.Update;
using Microsoft.AspNetCore.Authorization;
using Swashbuckle.AspNetCore.Annotations;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Core.Exceptions;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Manages reply
    /// </summary>
    [Authorize]
    [ApiController]
    [Produces("application/json")]
    public class ReplyController : ControllerBase
    {
        /// <summary>
        /// Assigned only in the constructor from dependency injection and shared by all four
        /// actions.
        /// </summary>
        private ICommentService _service;


        /// <summary>
        /// Initializes a new instance of the <see cref="ReplyController"/> 
        /// </summary>
        /// <param name="service"></param>
        public ReplyController(
            ICommentService service)
        {
            _service = service;
        }

        /// <summary>
        /// Gets a reply by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns>reply</returns>
        [HttpGet]
        [ProducesResponseType(typeof(CommentController), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetReplyById")]
        [Route("api/[controller]/{id}")]
        public async Task<ActionResult<Reply>> Get([FromRoute] Guid id)
        {
            var c = await _service.GetReply(id);
            // The service's reply is returned with 200; this method checks nothing about it.
            return Ok(c);
        }

        /// <summary>
        /// Creates a new reply
        /// </summary>
        /// <param name="value"></param>
        [HttpPost]
        [MinimumRole(Roles.Reader)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "PostReply")]
        [ProducesResponseType(201)]
        [ProducesResponseType(500)]
        [Route("api/[controller]")]
        public async Task<ActionResult<Reply>> Post([FromBody] NewReply value)
        {
            var newReply = await _service.CreateReply(value);
            // The reply built by the service is sent back in the body with status 200.
            return Ok(newReply);
        }

        /// <summary>
        /// Updates a reply
        /// </summary>
        /// <param name="value"></param>
        [HttpPut]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "PutReply")]
        [Route("api/[controller]")]
        public async Task<IActionResult> Put([FromBody] UpdateReply value)
        {
            // The reply to change is named inside the body rather than the URL, so the route has
            // no id segment.
            await _service.UpdateReply(value);
            return NoContent();
        }

        /// <summary>
        /// Deletes a reply
        /// </summary>
        /// <param name="id"></param>
        [HttpDelete]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteReply")]
        [Route("api/[controller]/{id}")]
        public async Task<IActionResult> Delete([FromRoute] Guid id)
        {
            await _service.DeleteReply(id);

            // Success returns 204 with no body; the id comes from the URL path.
            return NoContent();
        }
    }
}
