/*
 * Exposes read-only JSON endpoints for an admin content search. Each action forwards its route and
 * query values unchanged to the injected IAdminContentSearchService and wraps the awaited result
 * in a 200 response. The controller holds no state beyond that service, so the order of calls does
 * not matter to it. All six actions carry MinimumRole(Roles.Reader) and run
 * ModelValidationAttribute, which ServiceFilter resolves from the service container, before the
 * service is called. Apart from the Types route, every route carries an evaluation period GUID in
 * its path, and a string query value that is left out arrives as null.
 */
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.AdminContentSearch;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// Admin Content Search Controller
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class AdminContentSearchController : ControllerBase
    {
        /// <summary>
        /// The only dependency; every action's result comes from one call on it, so the registered
        /// implementation alone decides what each endpoint returns.
        /// </summary>
        private IAdminContentSearchService _service;

        /// <summary>
        /// Supplied by dependency injection once per controller instance, and shared by all six
        /// actions.
        /// </summary>
        public AdminContentSearchController(IAdminContentSearchService service)
        {
            _service = service;
        }
        /// <summary>
        /// Gets all available search item types for admin search
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(IEnumerable<ItemType>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAvailableSearchItems")]
        [Route("Types")]
        public async Task<ActionResult<IEnumerable<ItemType>>> GetAvailableSearchItems()
        {
            //// Execute Logic
            var result = await _service.GetAvailableSearchItemTypes();

            //// Return
            return Ok(result);
        }

        /// <summary>
        /// Gets a list of items matching type, etc
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(IEnumerable<ListItem>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetListItems")]
        [Route("EvaluationPeriod/{evaluationPeriodID}/Items")]
        public async Task<ActionResult<IEnumerable<ListItem>>> GetListItems([FromRoute] Guid evaluationPeriodID, [FromQuery] ItemTypeEnum itemType, [FromQuery] string searchString)
        {
            //// Execute Logic
            var result = await _service.GetListItems(evaluationPeriodID, itemType, searchString);

            //// Return
            return Ok(result);
        }

        /// <summary>
        /// itemID, primaryOwnerID and ownerID are optional and bind to null when left out of the
        /// query string. A value that is not a valid GUID fails model binding, and [ApiController]
        /// then answers 400 before the action runs. How the three filters combine is decided by the
        /// service's GetRelatedItems.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(RelatedItemResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetRelatedItems")]
        [Route("EvaluationPeriod/{evaluationPeriodID}/Items/RelatedItems")]
        public async Task<ActionResult<RelatedItemResult>> GetRelatedItems([FromRoute] Guid evaluationPeriodID, [FromQuery] ItemTypeEnum itemType, [FromQuery] Guid? itemID, [FromQuery] Guid? primaryOwnerID, [FromQuery] Guid? ownerID)
        {
            //// Execute Logic
            var result = await _service.GetRelatedItems(evaluationPeriodID, itemType, itemID, primaryOwnerID, ownerID);

            //// Return
            return Ok(result);
        }

        /// <summary>
        /// Takes no search text, only the period and the item type. Clients generated from Swagger
        /// see this action as GetAllItemsOfType, the SwaggerOperation id, rather than by its method
        /// name.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(RelatedItemResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllItemsOfType")]
        [Route("EvaluationPeriod/{evaluationPeriodID}/Items/AllItemsOfType")]
        public async Task<ActionResult<RelatedItemResult>> GetAllItemsByType([FromRoute] Guid evaluationPeriodID, [FromQuery] ItemTypeEnum itemType)
        {
            //// Execute Logic
            var result = await _service.GetAllItemsByType(evaluationPeriodID, itemType);

            //// Return
            return Ok(result);
        }

        /// <summary>
        /// Passes the period and item type to the service's owner lookup. The response body is
        /// whatever object that call returns, serialized as JSON by Ok.
        /// </summary>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(RelatedItemResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllOwnersByItemType")]
        [Route("EvaluationPeriod/{evaluationPeriodID}/Items/GetAllOwnersByItemType")]
        public async Task<ActionResult<Owner>> GetAllOwnersByItemType([FromRoute] Guid evaluationPeriodID, [FromQuery] ItemTypeEnum itemType)
        {
            //// Execute Logic
            var result = await _service.GetAllOwnersByItemType(evaluationPeriodID, itemType);

            //// Return
            return Ok(result);
        }

        /// <summary>
        /// Get all Owners for All ItemTypes
        /// </summary>
        /// <param name="evaluationPeriodID">Evaluation Period ID</param>
        /// <returns></returns>
        [HttpGet]
        [MinimumRole(Roles.Reader)]
        [ProducesResponseType(typeof(RelatedItemResult), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllOwnersForAllItemTypes")]
        [Route("EvaluationPeriod/{evaluationPeriodID}/Items/GetAllOwnersForAllItemTypes")]
        public async Task<ActionResult<Owner>> GetAllOwnersForAllItemTypes([FromRoute] Guid evaluationPeriodID)
        {
            //// Execute Logic
            var result = await _service.GetAllOwnersForAllItemTypes(evaluationPeriodID);

            //// Return
            return Ok(result);
        }

    }
}
