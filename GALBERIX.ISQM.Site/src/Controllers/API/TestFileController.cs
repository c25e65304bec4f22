#region Using Directives

using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Site.Attributes;


using GALBERIX.ISQM.Logic;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

using System;
using System.Collections.Generic;
using System.IO;

using System.Threading.Tasks;
using static GALBERIX.ISQM.Core.Extensions.GenericExtensions;
using GALBERIX.ISQM.Domain.File;

#endregion

namespace GALBERIX.ISQM.Site.Controllers.API {

	/// <summary>
	/// RESTful API enabling, among other functions, the CRUD operations for Test-related File entities.
	/// </summary>
	[Authorize]
	[ApiController]
	[Route("api/[controller]")]
	[Produces("application/json")]
	public class TestFileController : ControllerBase {

		#region Declarations

		/// <summary>
		/// Set once in the constructor and never replaced.
		/// </summary>
		private readonly ITestFileService _service;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for TestFile Controller
		/// </summary>
		/// <param name="service">The Test file service.</param>
		public TestFileController(ITestFileService service) {
			// Supplied by dependency injection.
			this._service = service;
		}

		#endregion

		#region Methods

		#region Upload

		/// <summary>
		/// Uploads a Test-related file in the database.
		/// </summary>
		/// <param name="testID">The unique identifier of the Test associated with the file to be uploaded.</param>
		/// <param name="uploadedFile">File to be uploaded.</param>
		/// <returns>No content.</returns>
		[HttpPost]
		[MinimumRole(Roles.ItemOwner)]
		[ProducesResponseType(204)]
		[ProducesResponseType(500)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "UploadTestFile")]
		public async Task<ActionResult<TestFile>> Upload(Guid testID, IFormFile uploadedFile) {
			// A missing or unnamed form part binds to null; throwing here stops the service from
			// receiving a null file, and the resulting status depends on how exceptions are
			// handled for the site.
			if (uploadedFile.IsNull()) {
				throw new FileNotFoundException();
			}

			// testID has no binding attribute and no route segment, so it comes from the query
			// string and defaults to Guid.Empty if absent.
			await this._service.UploadTestFile(testID, uploadedFile);

			return NoContent();
		}

		#endregion

		#region GetByID

		/// <summary>
		/// Gets an file by its unique identifier.
		/// </summary>
		/// <param name="testFileID">The file unique identifier.</param>
		/// <returns>As a data transfer object, a Test File.</returns>
		[HttpGet("{testFileID}")]
		[MinimumRole(Roles.Reader)]
		[ProducesResponseType(typeof(FileContentResult), 200)]
		[ProducesResponseType(500)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetTestFile")]
		public async Task<FileContentResult> GetByID([FromRoute] Guid testFileID) {
			var result = await this._service.GetTestFile(testFileID);

			// The download name is Name followed by Extension with nothing inserted, so Extension
			// must carry its own leading dot, e.g. "report" + ".pdf" gives "report.pdf".
			return File(result.Data, result.FileType, result.Name + result.Extension);
		}

		#endregion

		#region GetAll

		/// <summary>
		/// Retrieves all files belonging to a specific Test
		/// </summary>
		/// <param name="testID">The unique identifier of the Test.</param>
		/// <returns>As a data transfer object, an enumerable list of Test Files.</returns>
		[HttpGet("All/{testID}")]
		[MinimumRole(Roles.Reader)]
		[ProducesResponseType(typeof(IEnumerable<TestFile>), 200)]
		[ProducesResponseType(500)]
		[ProducesResponseType(400)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetFiles")]
		public async Task<ActionResult<IEnumerable<TestFile>>> GetAll([FromRoute] Guid testID) {
			// The list is scoped to a single test; what is included after soft deletion depends on
			// the service.
			var result = await this._service.GetAllTestFiles(testID);

			return Ok(result);
		}

		#endregion

		#region Delete

		/// <summary>
		/// Deletes a Test-related file or sets its SoftDeletion property to true.
		/// </summary>
		/// <param name="id">File unique identifier</param>
		/// <param name="softDelete">True (or empty) if should be soft deleted; otherwise, false.</param>
		/// <returns>As currently implemented by our Delete methods, no content.</returns>
		[HttpDelete("{id}/{softDelete}")]
		[RequiredRole]
		[ProducesResponseType(204)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "DeleteTestFile")]
		public async Task<ActionResult> Delete([FromRoute] Guid id, [FromRoute] bool softDelete = true) {
			// This action has no MinimumRole attribute, so only RequiredRole and the
			// controller-level Authorize gate it.
			await _service.DeleteTestFile(id, softDelete);
			return NoContent();
		}

		#endregion

		#region Restore

		/// <summary>
		/// Restores a Test-related file (sets its SoftDeletion property  to false).
		/// </summary>
		/// <param name="id">The file unique identifier.</param>
		/// <returns>As currently implemented by our Restore methods, NoContent.</returns>
		[HttpPut("Restore/{id}")]
		[MinimumRole(Roles.SystemAdministrator)]
		[ProducesResponseType(204)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "RestoreTestFile")]
		public async Task<ActionResult> Restore([FromRoute] Guid id) {
			// Needs at least SystemAdministrator, higher than the ItemOwner role that can upload.
			await _service.RestoreTestFile(id);

			return NoContent();
		}

		#endregion
		#endregion
	}
}
