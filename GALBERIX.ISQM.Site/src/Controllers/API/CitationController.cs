/*
 * Exposes citation records under api/Citation by turning each request into one call on the
 * injected ICitationService and wrapping the result in a status response. Routing and model
 * binding supply the arguments, and the ModelValidationAttribute service filter runs before each
 * action. No action catches exceptions, so a failure in the service propagates out of the
 * controller. Reads answer 200, create answers 201 with a link back to GetByID, and update and
 * delete answer 204.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Site.Attributes;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Core.ActionFilters;
using System.Net;
using Swashbuckle.AspNetCore.Annotations;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// [Authorize] on the class requires an authenticated user for every action, in addition to
    /// each action's own role attribute, and the class route starts every path with api/Citation.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class CitationController : ControllerBase
    {
        /// <summary>
        /// Assigned only in the constructor, from dependency injection, and used by every action.
        /// </summary>
        private ICitationService _service;

        public CitationController(ICitationService service)
        {
            _service = service;
        }

        // GET: api/Citation/5
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(Citation), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetCitation")]
        [Route("{id}")]
        public async Task<ActionResult<Citation>> GetByID([FromRoute] Guid id)
        {
            // GetCitation has both a Guid and a string overload, and the static type of id picks
            // the Guid one here. A path segment that is not a GUID leaves a binding error in
            // ModelState instead of a value.
            var result = await _service.GetCitation(id);
            return Ok(result);
        }

        /// <summary>
        /// The literal GetCitationByName segment gives this route one more segment than {id}, so
        /// the two never compete. A bare api/Citation/GetCitationByName has one segment fewer and
        /// matches the {id} route instead.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(Citation), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetCitationByName")]
        [Route("GetCitationByName/{name}")]
        public async Task<ActionResult<Citation>> GetByName([FromRoute] string name)
        {
            // Because name is a string, this binds to the string overload. For example, GET
            // api/Citation/GetCitationByName/Intro passes "Intro".
            var result = await _service.GetCitation(name);
            return Ok(result);
        }

        // GET: api/Citation
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(IEnumerable<Citation>), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllCitations")]
        public async Task<ActionResult<Citation>> GetAll()
        {
            var result = await _service.GetAllCitations();
            return Ok(result);
        }

        // POST: api/Citation
        [HttpPost]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(typeof(Citation), (int)HttpStatusCode.Created)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateCitation")]
        public async Task<ActionResult> Create([FromBody] NewCitation newCitation)
        {
            var result = await _service.CreateCitation(newCitation);
            // Answers 201 with the created citation as the body and a Location header generated
            // from the action named "GetByID", such as api/Citation/{new ID}. Renaming GetByID
            // breaks that link, and a null result throws when ID is read.
            return CreatedAtAction("GetByID", new { id = result.ID }, result);
        }

        // PUT: api/Citation
        [HttpPut]
        [RequiredRole]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.Conflict)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateCitation")]
        public async Task<ActionResult> Update([FromBody] UpdateCitation updatedCitation)
        {
            // The route has no id segment, so anything that identifies the citation travels in the
            // body. This body itself only returns 204.
            await _service.UpdateCitation(updatedCitation);
            return NoContent();
        }

        // DELETE: api/Citation/5
        [HttpDelete]
        [RequiredRole]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteCitation")]
        [Route("{id}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id)
        {
            await _service.DeleteCitation(id);
            return NoContent();
        }
    }
}
