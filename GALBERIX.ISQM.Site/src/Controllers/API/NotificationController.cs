using GALBERIX.ISQM.Core.ActionFilters;
using GALBERIX.ISQM.Core.Services.Identity;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Request;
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
    /// The signed-in user's notifications. Attribute routed under api/, so the MVC NotificationController of the
    /// same name keeps the conventional /Notification route.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class NotificationController : ControllerBase
    {
        private readonly INotificationService _service;
        private readonly IIdentityService _identityService;

        /// <summary>
        /// The identity service gives the signed-in user's ID, so no caller names another user.
        /// </summary>
        public NotificationController(INotificationService service, IIdentityService identityService)
        {
            _service = service;
            _identityService = identityService;
        }

        /// <summary>
        /// The signed-in user's notifications, filtered by read state and type.
        /// </summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<Notification>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetAllNotifications")]
        public async Task<ActionResult<IEnumerable<Notification>>> GetAll(NotificationGetBy getBy = NotificationGetBy.All, NotificationTypeEnum type = NotificationTypeEnum.All)
        {
            var result = await _service.GetAllNotifications(new GetAllNotifications { UserID = await _identityService.GetMyUserID(), GetBy = getBy, Type = type });
            return Ok(result);
        }

        /// <summary>
        /// A notification by its ID.
        /// </summary>
        [MinimumRole(Roles.Reader)]
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(Notification), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "GetNotification")]
        public async Task<ActionResult<Notification>> GetByID([FromRoute] Guid id)
        {
            var result = await _service.GetNotification(id);
            return Ok(result);
        }

        /// <summary>
        /// Marks one of the signed-in user's notifications read (the service toggles its read state).
        /// </summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpPut("read/{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "ReadNotification")]
        public async Task<ActionResult> Read([FromRoute] Guid id)
        {
            await _service.ReadNotification(id, await _identityService.GetMyUserID());
            return NoContent();
        }

        /// <summary>
        /// Marks all of the signed-in user's notifications read.
        /// </summary>
        [MinimumRole(Roles.ReportReader)]
        [HttpPut("readall")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "ReadAllNotifications")]
        public async Task<ActionResult> ReadAll()
        {
            await _service.ReadAllNotifications(await _identityService.GetMyUserID());
            return NoContent();
        }

        /// <summary>
        /// Deletes a notification.
        /// </summary>
        [MinimumRole(Roles.Reader)]
        [HttpDelete("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [ServiceFilter(typeof(ModelValidationAttribute))]
        [SwaggerOperation(OperationId = "DeleteNotification")]
        public async Task<ActionResult> Delete([FromRoute] Guid id)
        {
            await _service.DeleteNotification(id);
            return NoContent();
        }
    }
}
