#region Using Directives

using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Site.Attributes;

using GALBERIX.ISQM.Logic;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#endregion

namespace GALBERIX.ISQM.Site.Controllers.API {

	/// <summary>
	/// RESTful API enabling, among other functions, the CRUD operations for Test entities.
	/// </summary>
	[Authorize]
	[ApiController]
	[Route("api/[controller]")]
	[Produces("application/json")]
	public class TestController : ControllerBase {

		#region Declarations

		/// <summary>
		/// Assigned only in the constructor; every action delegates to this service, so the
		/// controller holds no state between requests.
		/// </summary>
		private ITestService _service;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for Test Controller
		/// </summary>
		/// <param name="service">The Test service.</param>
		public TestController(ITestService service) {
			// The service is supplied by dependency injection; no null check is made here, so a
			// missing registration surfaces when the first action calls the service.
			this._service = service;
		}

		#endregion

		#region Methods

		#region GetByID

		/// <summary>
		/// Gets a Test by its unique identifier.
		/// </summary>
		/// <param name="id">The unique identifier for the Test.</param>
		/// <returns>As a data transfer object, a Test.</returns>
		[HttpGet("{id}")]
		[MinimumRole(Roles.Reader)]
		[ProducesResponseType(typeof(Test), 200)]
		[ProducesResponseType(500)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetTest")]
		public async Task<ActionResult<Test>> GetByID([FromRoute] Guid id) {
			// No null check follows, so a missing ID reaches the client as a 200 with whatever the
			// service returns unless the service itself throws.
			var result = await this._service.GetTest(id);

			return Ok(result);
		}

		#endregion

		#region Create

		/// <summary>
		/// Creates a new Test, subject to the Client-Portal-Entity-Project-Applicability relational path. 
		/// If true for the base version, creates four entries in the SQL database (testEntity, test, testScope, testObjectiveLink);
		/// If false for the modified version, creates two entries in the SQL database (test, testScope).
		/// </summary>
		/// <param name="newTest">The Test to create (a Data Transfer Object being POSTed to the database).</param>
		/// <param name="isBase">True if for the base version (the default value), false if for the modified version.</param>
		/// <returns>As currently implemented by our standard backend Create methods, an ActionResult of type Test.</returns>
		[HttpPost("{isBase}")]
		[MinimumRole(Roles.ItemOwner)]
		[ProducesResponseType(typeof(Test), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "CreateTest")]
		public async Task<ActionResult> Create([FromBody] Domain.Create.NewTest newTest, [FromRoute] bool isBase = true) {
			// isBase is a route segment, so a POST to the bare route without it does not match
			// this action; the default of true applies only to direct calls.
			var result = await this._service.CreateTest(newTest, isBase);

			// "GetByID" must stay the action name of the single-test GET; renaming that action
			// breaks the Location header. The anonymous object yields a route value named ID,
			// matched to the {id} template case-insensitively.
			return CreatedAtAction("GetByID", new { result.ID }, result);
		}

		#endregion

		#region Update

		/// <summary>
		/// Updates a Test.
		/// </summary>
		/// <param name="updatedTest">The updated Test.</param>
		/// <param name="isBase">True if for the base version (the default value), false if for the modified version.</param>
		/// <returns>As currently implemented by our standard backend Update methods, with an NoContent ActionResult type.</returns>
		[HttpPut("{isBase}")]
		[MinimumRole(Roles.ItemOwner)]
		[RequiredRole]
		[ProducesResponseType(204)]
		[ProducesResponseType(400)]
		[ProducesResponseType(409)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "UpdateTest")]
		public async Task<ActionResult> Update([FromBody] Domain.Update.UpdateTest updatedTest, [FromRoute] bool isBase = true) {
			// The service is expected to signal conflicts or missing records by throwing, since
			// this action always answers 204 once the call returns.
			await this._service.UpdateTest(updatedTest, isBase);

			return NoContent();
		}

		#endregion

		#region Delete

		/// <summary>
		/// Deletes a test.
		/// </summary>
		/// <param name="id">The unique identifier for the test.</param>
		/// <param name="softDelete">True (or empty) if should be soft deleted; otherwise, false.</param>
		/// <returns>As currently implemented by our Delete methods, no content.</returns>
		[HttpDelete("{id}/{softDelete}")]
		[MinimumRole(Roles.ItemOwner)]
		[RequiredRole]
		[ProducesResponseType(204)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "DeleteTest")]
		public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true) {
			// Both route segments are required to match the template, so softDelete must be given
			// explicitly as true or false in the URL.
			await this._service.DeleteTest(id, softDelete);

			return NoContent();
		}

		#endregion

		#region RestoreTest

		/// <summary>
		/// Sets a Test's SoftDeletion property to false.
		/// </summary>
		/// <param name="id">The unique identifier for the Test.</param>
		/// <returns>As currently implemented by our Restore methods, no content.</returns>
		[HttpPut("restore/{id}")]
		[MinimumRole(Roles.SystemAdministrator)]
		[ProducesResponseType(204)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "RestoreTest")]
		public async Task<ActionResult> RestoreTest([FromRoute] Guid id) {
			// Restoring needs the SystemAdministrator role, which is a different threshold from the ItemOwner role
			// that can delete.
			await _service.RestoreTest(id);
			return NoContent();
		}

		#endregion

		#region GetNextAvailableIdentifier

		/// <summary>
		/// Searches the repository and returns the next available identifier ("TST-####") for the Test for the set of characteristics 
		/// for the Test Nature, Template Group, and Classification.
		/// </summary>
		/// <param name="evaluationPeriodID">Guid; unique identifier of the evaluation period.</param>
		/// <returns>
		/// 	If fully successful, the next unused identifier; otherwise, String.Empty.
		/// </returns>
		[HttpGet("nextavailableidentifier")]
		[MinimumRole(Roles.ItemOwner)]
		[ProducesResponseType(typeof(string), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetNextAvailableIdentifier")]
		public async Task<ActionResult> GetNextAvailableIdentifier(Guid evaluationPeriodID) {
			// The service may return an empty string; it is still sent with 200, so callers must
			// test for empty rather than rely on the status code.
			var result = await _service.GetNextAvailableIdentifier(evaluationPeriodID);

			return Ok(result);
		}

		#endregion

		#region GetAllTests

		/// <summary>
		/// Searches the repository and retrieves all Tests.
		/// </summary>
		/// <param name="evaluationPeriodID">The unique identifier for the evaluation period.</param>
		/// <returns>As a data transfer object, an enumerable list of Test.</returns>
		[HttpGet("getall")]
		[MinimumRole(Roles.ReportReader)]
		[ProducesResponseType(typeof(IEnumerable<Test>), 200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetAll")]
		public async Task<ActionResult> GetAllTests(Guid evaluationPeriodID) {
			// evaluationPeriodID has no binding attribute, so it is read from the query string; if
			// omitted it binds as Guid.Empty rather than being rejected.
			var result = await this._service.GetAllTests(evaluationPeriodID);

			return Ok(result);
		}

		#endregion

		#region GetStatusTypes

		/// <summary>
		/// Retrieves all possible TestStatus records.
		/// </summary>
		/// <returns>As a data transfer object, an enumerable list of TestStatus records.</returns>
		[HttpGet("StatusTypes")]
		[MinimumRole(Roles.ReportReader)]
		[ProducesResponseType(typeof(IEnumerable<TestStatus>), 200)]
		[ProducesResponseType(500)]
		[ProducesResponseType(400)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetStatusTypes")]
		public async Task<ActionResult<IEnumerable<TestStatus>>> GetStatusTypes() {
			// Status types take no parameters, so the list is the same for every evaluation
			// period.
			var result = await this._service.GetStatusTypes();

			return Ok(result);
		}

		#endregion

		#region GetAllTesters

		/// <summary>
		/// Searches the repository and returns the list of testers.
		/// </summary>
		/// <param name="evaluationPeriodID">The unique identifier for the evaluation period.</param>
		/// <returns>An enumerable list of testers.</returns>
		[HttpGet("GetAllTesters/{evaluationPeriodID}")]
		[MinimumRole(Roles.ReportReader)]
		[ProducesResponseType(typeof(IEnumerable<Owner>), 200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetAllTesters")] 
		public async Task<ActionResult<IEnumerable<Owner>>> GetAllTesters([FromRoute] Guid evaluationPeriodID) {
			// Unlike GetAllTests, the evaluation period is a route segment here, so it cannot be
			// omitted.
			var result = await this._service.GetAllTesters(evaluationPeriodID);

			return Ok(result);
		}

		#endregion
		#endregion

	}
}
