/*
 * Serves components under api/Component: fetch by ID, create, update, delete with a softDelete
 * flag, restore, the next available component number for an evaluation period, and the full list
 * for a period. Each action forwards its bound inputs in a single call to the injected
 * IComponentService and answers 200, 201 or 204. Nothing here catches exceptions, so a failure in
 * the service propagates to the pipeline. The literal segments restore, nextavailablenumber and
 * getall outrank the {id} parameter in routing, so GET api/Component/getall reaches
 * GetAllComponents, not GetByID.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// [Authorize] covers every action, and the class route prefixes each path with api/Component.
    /// Each SwaggerOperation is written fully qualified because this file has no using for
    /// Swashbuckle.AspNetCore.Annotations.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class ComponentController : ControllerBase
    {
        /// <summary>
        /// Assigned only in the constructor, from dependency injection, and shared by all actions.
        /// </summary>
        private IComponentService _service;

        public ComponentController(IComponentService service)
        {
            _service = service;
        }

        // GET: api/Component/5
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(Component), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(OperationId = "GetComponent")]
        [Route("{id}")]
        public async Task<ActionResult<Component>> GetByID([FromRoute] Guid id)
        {
            // An id that is not a GUID records a binding error in ModelState instead of supplying
            // a value.
            var result = await _service.GetComponent(id);
            return Ok(result);
        }

        // POST: api/Component
        [HttpPost]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType(typeof(Component), (int)HttpStatusCode.Created)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(OperationId = "CreateComponent")]
        public async Task<ActionResult> Create([FromBody] NewComponent newComponent)
        {
            var result = await _service.CreateComponent(newComponent);
            // Answers 201 with a Location header generated from the action named "GetByID", such
            // as api/Component/{new ID}. Renaming that method breaks link generation, and a null
            // result from the service throws when ID is read.
            return CreatedAtAction("GetByID", new { id = result.ID }, result);
        }

        // PUT: api/Component
        [HttpPut]
        [RequiredRole]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.Conflict)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(OperationId = "UpdateComponent")]
        public async Task<ActionResult> Update([FromBody] UpdateComponent updatedComponent)
        {
            // The route has no id, so the component to change is identified only through the
            // UpdateComponent body.
            await _service.UpdateComponent(updatedComponent);
            return NoContent();
        }

        // DELETE: api/Component/5/true
        [HttpDelete]
        [RequiredRole]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(OperationId = "DeleteComponent")]
        [Route("{id}/{softDelete}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // softDelete is a required route segment, and its C# default of true does not make it
            // optional. DELETE api/Component/{id}/false passes false, while DELETE
            // api/Component/{id} with no second segment matches no action in this controller.
            await _service.DeleteComponent(id, softDelete);
            return NoContent();
        }

        // PUT: api/Component/restore/5
        [HttpPut]
        [MinimumRole(Roles.SystemAdministrator)]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(OperationId = "RestoreComponent")]
        [Route("restore/{id}")]
        public async Task<ActionResult> RestoreComponent([FromRoute] Guid id)
        {
            // Only SystemAdministrator and higher may restore, a stricter role than the ItemOwner minimum needed
            // to create.
            await _service.RestoreComponent(id);
            return NoContent();
        }

        // GET: api/Component/nextavailablenumber
        [HttpGet]
        [MinimumRole(Roles.ItemOwner)]
        [ProducesResponseType((typeof(int)), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(OperationId = "GetNextAvailableComponentNumber")]
        [Route("nextavailablenumber")]
        public async Task<ActionResult> GetNextAvailableComponentNumber(Guid evaluationPeriodID)
        {
            // evaluationPeriodID has no binding attribute, so as a simple type under
            // [ApiController] inference it is read from the query string, as in GET
            // api/Component/nextavailablenumber?evaluationPeriodID=<guid>. The value returned by
            // the service is sent with 200.
            var result = await _service.GetNextAvailableComponentNumber(evaluationPeriodID);
            return Ok(result);
        }

        /// <summary>
        /// GEt all
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.ReportReader)]
        [ProducesResponseType(typeof(IEnumerable<Component>), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(OperationId = "GetAll")]
        [Route("getall")]
        public async Task<ActionResult> GetAllComponents(Guid evaluationPeriodID)
        {
            // evaluationPeriodID comes from the query string like the endpoint above, and ReportReader
            // is the minimum role here, not ItemOwner.
            var result = await _service.GetAllComponents(evaluationPeriodID);
            // The OperationId "GetAll" has no Component prefix, unlike the other operations here,
            // and OpenAPI operation ids must be unique across the whole generated document.
            return Ok(result);
        }
    }
}
