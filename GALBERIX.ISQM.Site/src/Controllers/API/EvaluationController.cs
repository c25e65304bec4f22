/*
 * Serves evaluations over HTTP under api/Evaluation to signed-in users. Each action passes its
 * route or body values to the injected evaluation service and wraps the awaited result in a status
 * code. Every action runs the model validation filter first. Create and the two reads answer 200
 * with the service's data, while Update, Delete and Restore answer 204 with no body. The service
 * instance is the only state the actions share.
 */
using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Update;
using GALBERIX.ISQM.Logic;
using GALBERIX.ISQM.Site.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Site.Controllers.API
{
    /// <summary>
    /// The REST end point for the Evaluation entities
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class EvaluationController : ControllerBase
    {
        /// <summary>
        /// Every action makes exactly one awaited call on this service, and the controller adds no
        /// checks or mapping of its own.
        /// </summary>
        private readonly IEvaluationService _service;

        /// <summary>
        ///Initializes a new instance of the <see cref="EvaluationController"/> class.
        /// </summary>
        public EvaluationController(IEvaluationService service)
        {
            this._service = service;
        }

        //Create Route
        /// <summary>Api for Create</summary> 
        [MinimumRole(Roles.ItemOwner)]
        [HttpPost]
        [ProducesResponseType(typeof(Evaluation), 200)]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "CreateEvaluation")]
        public async Task<ActionResult<Evaluation>> Create([FromBody] NewEvaluation newEvaluation)
        {
            // The created evaluation comes back with 200 rather than 201, so clients read it from
            // the body and get no Location header.
            Evaluation evaluation = await _service.CreateEvaluation(newEvaluation);

            return Ok(evaluation);
        }

        //GetByID Route
        /// <summary>Api for GetByID</summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [ProducesResponseType(typeof(Evaluation), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetEvaluation")]
        [Route("{evaluationID}")]
        public async Task<ActionResult<Evaluation>> GetByID([FromRoute] Guid evaluationID)
        {
            // Only the route ID reaches the service. A value that does not bind as a GUID is
            // rejected by model binding before this line runs.
            Evaluation Evaluation = await _service.GetEvaluation(evaluationID);

            return Ok(Evaluation);
        }
        //Update Route
        /// <summary>Api for UpdateEvaluations</summary>
        [MinimumRole(Roles.Reader)]
        [HttpPut]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "UpdateEvaluation")]
        [Route("Update")]
        public async Task<ActionResult> Update([FromBody] UpdateEvaluation updateEvaluation)
        {
            // The whole update arrives in the body and nothing is echoed back, so a caller who
            // needs the stored values must read the evaluation again.
            await _service.UpdateEvaluation(updateEvaluation);
            return NoContent();
        }
        //All Route
        /// <summary>Api for ReadAllEvaluations</summary>
        [MinimumRole(Roles.Reader)]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<Evaluation>), 200)]
        [ProducesResponseType(500)]
        [ProducesResponseType(400)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAll")]
        [Route("All/{evaluationPeriodID}")]
        public async Task<ActionResult<IEnumerable<Evaluation>>> GetAll([FromRoute] Guid evaluationPeriodID)
        {
            // The period ID limits the list to one evaluation period. The service's result is
            // returned as it is, with no paging or sorting here.
            IEnumerable<Evaluation> applicabilityAssessments = await _service.GetAllEvaluations(evaluationPeriodID);

            return Ok(applicabilityAssessments);
        }
        //Delete Route
        /// <summary>Api for Delete</summary>
        [RequiredRole]
        [HttpDelete]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteEvaluation")]
        [Route("{id}/{softDelete}")]
        public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true)
        {
            // softDelete is read from the path, so DELETE api/Evaluation/{id}/false passes false
            // to the service and .../true passes true.
            await _service.DeleteEvaluation(id, softDelete);

            return NoContent();
        }
        //Restore Route
        /// <summary>Api for Restore</summary>
        [MinimumRole(Roles.SystemAdministrator)]
        [HttpPut]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "RestoreEvaluation")]
        [Route("Restore/{id}")]
        public async Task<ActionResult> Restore([FromRoute] Guid id)
        {
            // Restore takes only the ID and returns no body. It is a PUT on its own Restore/{id}
            // path, so it does not collide with Update's fixed Update path.
            await _service.RestoreEvaluation(id);

            return NoContent();
        }
    }
}
