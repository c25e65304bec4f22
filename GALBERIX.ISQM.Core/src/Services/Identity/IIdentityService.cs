using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Core.Services.Identity
{
	/// <summary>
	/// The signed-in user's identity and directory lookups.
	/// </summary>
	public interface IIdentityService
	{
		Task<Guid> GetMyUserID();
		Task<string> GetMyDepartment();
		Task<string> GetMyName();
		Task<string> GetMyInitials();
		Task<string> GetMyProfileImageBase64();
		Task<string> GetMyTitle();
		Task<User> GetUserByID(Guid id);
		Task ValidateUserExistsByID(Guid id);
		Task<IEnumerable<User>> SearchUser(string searchString);
	}
}
