namespace GALBERIX.ISQM.Site.Controllers.API
{
    using System.Threading.Tasks;
    using Logic;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Swashbuckle.AspNetCore.Annotations;
    using Attributes;
    using Core.ActionFilters;
    using Domain;
    using Domain.Request;
    using Domain.UserItemManagement.APIResponse;

    /// <summary>
    /// Defines the <see cref="UserItemController" />.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class UserItemController : ControllerBase
    {
        private readonly IUserItemService _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserItemController"/> class.
        /// </summary>
        /// <param name="service">The service<see cref="IUserItemService"/>.</param>
        public UserItemController(IUserItemService service)
        {
            // The service is resolved per request by dependency injection; every action below only
            // forwards the body to it, so filtering and shaping of the user's items happen there.
            _service = service;
        }

        /// <summary>
        /// The GetUserComponents.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserComponents}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserComponents), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserComponents")]
        [Route("GetUserComponents")]
        public async Task<ActionResult<UserComponents>> GetUserComponents([FromBody] GetUserItems request)
        {
            // By the time this runs, MinimumRole has confirmed at least the Reader role and
            // ModelValidationAttribute has run on the body, so the service receives a request that
            // passed both filters.
            var result = await this._service.GetUserComponents(request);
            // Ok returns status 200 although the attributes document 201; clients and the
            // generated Swagger client should not rely on 201 here.
            return this.Ok(result);
        }

        /// <summary>
        /// The GetUserComponentActivities.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserComponentActivities}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserComponentActivities), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserComponentActivities")]
        [Route("GetUserComponentActivities")]
        public async Task<ActionResult<UserComponentActivities>> GetUserComponentActivities([FromBody] GetUserItems request)
        {
            // Same contract as GetUserComponents: a Reader-or-higher caller, a body that passed
            // the validation filter, and the service result returned as 200.
            var result = await this._service.GetUserComponentActivities(request);
            return this.Ok(result);
        }

        /// <summary>
        /// The GetUserObjectives.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserObjectives}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserObjectives), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserObjectives")]
        [Route("GetUserObjectives")]
        public async Task<ActionResult<UserObjectives>> GetUserObjectives([FromBody] GetUserItems request)
        {
            // HttpPut is used for a read so that the GetUserItems filter can travel in the request
            // body; changing the verb changes the route clients call.
            var result = await this._service.GetUserObjectives(request);
            return this.Ok(result);
        }

        /// <summary>
        /// The GetUserRequirements.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserRequirements}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserRequirements), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserRequirements")]
        [Route("GetUserRequirements")]
        public async Task<ActionResult<UserRequirements>> GetUserRequirements([FromBody] GetUserItems request)
        {
            // Each action's OperationId matches its method name; renaming one changes the
            // operation name generated clients use.
            var result = await this._service.GetUserRequirements(request);
            return this.Ok(result);
        }

        /// <summary>
        /// The GetUserRisks.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserRisks}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserRisks), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserRisks")]
        [Route("GetUserRisks")]
        public async Task<ActionResult<UserRisks>> GetUserRisks([FromBody] GetUserItems request)
        {
            // Any exception from the service is not caught here and flows to the pipeline's error
            // handling, which matches the documented 500.
            var result = await this._service.GetUserRisks(request);
            return this.Ok(result);
        }

        /// <summary>
        /// The GetUserResponses.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserResponses}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserResponses), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserResponses")]
        [Route("GetUserResponses")]
        public async Task<ActionResult<UserResponses>> GetUserResponses([FromBody] GetUserItems request)
        {
            // Responses follow the same pattern: the service result is returned unchanged with
            // status 200.
            var result = await this._service.GetUserResponses(request);
            return this.Ok(result);
        }

        /// <summary>
        /// The GetUserTests.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserTests}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserTests), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserTests")]
        [Route("GetUserTests")]
        public async Task<ActionResult<UserTests>> GetUserTests([FromBody] GetUserItems request)
        {
            // Adding an action to this controller needs the same MinimumRole and ServiceFilter
            // attributes, because the class-level Authorize checks only that the caller is signed
            // in.
            var result = await this._service.GetUserTests(request);
            return this.Ok(result);
        }

        /// <summary>
        /// The GetUserFindings.
        /// </summary>
        /// <param name="request">The request<see cref="GetUserItems"/>.</param>
        /// <returns>The <see cref="Task{ActionResult{UserFindings}}"/>.</returns>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(typeof(UserFindings), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetUserFindings")]
        [Route("GetUserFindings")]
        public async Task<ActionResult<UserFindings>> GetUserFindings([FromBody] GetUserItems request)
        {
            // Findings close the set of item types; each maps one to one onto a service method of
            // the same name.
            var result = await this._service.GetUserFindings(request);
            return this.Ok(result);
        }
    }
}
