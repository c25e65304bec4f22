#region Using Directives

using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Site.Attributes;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

using System;
using System.Threading.Tasks;

#endregion

namespace GALBERIX.ISQM.Site.Controllers.API {

	/// <summary>
	/// RESTful API enabling, among other functions, getting information on the current and other users.
	/// </summary>
	[Authorize]
	[ApiController]
	[Route("api/[controller]")]
	[Produces("application/json")]
	public class UserController : ControllerBase {

		#region Declarations

		/// <summary>
		/// Set once in the constructor; all actions read the signed-in user through this service.
		/// </summary>
		private readonly IUserService _service;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for User Controller
		/// </summary>
		/// <param name="service">The User service.</param>
		public UserController(IUserService service) {
			// Supplied by dependency injection.
			this._service = service;
		}

		#endregion

		#region Methods

		#region GetCurrentUser

		/// <summary>
		/// Gets the primary information on the current user.
		/// </summary>
		/// <returns>As a data transfer object, a User.</returns>
		[HttpGet("/GetCurrentUser")]
		[MinimumRole(Roles.ReportReader)]
		[ProducesResponseType(typeof(User), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetCurrentUser")]
		public async Task<ActionResult<User>> GetCurrentUser() {
			// The leading slash makes the route absolute, so this is served at /GetCurrentUser and
			// not under api/User.
			var result = await _service.GetCurrentUser();

			return Ok(result);
		}

		#endregion

		#region GetCurrentUserID

		/// <summary>
		/// Gets the unique identifier of the current user for this session.
		/// </summary>
		/// <returns>The unique identifier of the current user.</returns>
		[HttpGet("/GetCurrentUserID")]
		[MinimumRole(Roles.ReportReader)]
		[ProducesResponseType(typeof(Guid), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "GetCurrentUserID")]
		public async Task<ActionResult<User>> GetCurrentUserID() {
			// A null user would throw on the property access below, so the service must always
			// return a user for an authenticated request.
			var user = await _service.GetCurrentUser();
			var result = user.UserID;

			return Ok(result);
		}

		#endregion

		#region Security

		/// <summary>
		/// Determines whether a user entity has permission for any engagement user role.
		/// </summary>
		/// <param name="entityID">The Entity unique identifier.</param>
		/// <returns>True if the current user has permission; otherwise, false.</returns>
		[HttpGet("/HasEntityUserPermission/{entityID}")]
		[MinimumRole(Roles.Reader)]
		[ProducesResponseType(typeof(bool), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "HasEntityUserPermission")]
		public async Task<ActionResult<bool>> HasEntityUserPermission([FromRoute] Guid entityID) {
			// Only the entity is passed; the null and empty-string arguments leave the remaining
			// criteria unset, so the answer covers any role on the entity.
			var result = await _service
				.HasEntityUserPermission(entityID, null, "");

			return Ok(result);
		}

		/// <summary>
		/// Determines whether the current user has at least the minimum role.
		/// <br /><br />NOTE: Can be implemented only at a Controller or Action level with minimum role parameter.
		/// The current user has the role if it is equal to or greater than the minimum role.
		/// When used, the framework checks the HTTP verb of the action against the minimum role permissions.
		/// <para>All requests default to an observer minimum role.</para>
		/// <para>"Queries" (which are read-type actions -- HTTP GETs) default to an observer minimum role.</para>
		/// <para>"Commands" (which are data manipulation actions -- HTTP POST, PUT, and DELETEs) default to a user minimum role.</para>
		/// <para>The minimum role is designed to guarantee in the case where actions are overridden, the minimum access role is the default.</para>
		/// </summary>
		/// <param name="minimumRolePermission">The minimum role required.</param>
		/// <param name="currentUserPermissionRole">The role of the current user.</param>
		/// <returns>True if the current user has at least the minimum role; otherwise, false.</returns>
		[HttpGet("/AuthenticateMinimumRole")]
		[MinimumRole(Roles.ReportReader)]
		[ProducesResponseType(typeof(bool), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(500)]
		[ServiceFilter(typeof(ModelValidationAttribute))]
		[SwaggerOperation(OperationId = "AuthenticateMinimumRole")]
		public async Task<ActionResult<bool>> AuthenticateMinimumRole(Roles minimumRolePermission, Roles currentUserPermissionRole) {
			// Both roles come from the query string, so this only compares the two values supplied
			// by the caller and does not read the signed-in user's actual role.
			var result = await _service
				.AuthenticateMinimumRole(minimumRolePermission, currentUserPermissionRole);

			return Ok(result);
		}
		#endregion
		#endregion
	}
}
