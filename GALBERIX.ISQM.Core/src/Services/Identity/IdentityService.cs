using GALBERIX.ISQM.Core.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.Identity.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GALBERIX.ISQM.Core.Services.Cache;

namespace GALBERIX.ISQM.Core.Services.Identity
{
	/// <summary>
	/// Reads the signed-in user's directory data through Microsoft Graph, caching each profile and
	/// photo for one hour under a key built from the object id.
	/// </summary>
	public class IdentityService : IIdentityService
	{
		private readonly ITokenAcquisition _tokenAcquisition;
		private readonly WebOptions _webOptions;
		private readonly IConfiguration _config;
		private readonly IHttpContextAccessor _httpContextAccessor;
		private readonly ICache _cache;
		private readonly GraphServiceClient _graphServiceClient;
		private readonly IStringLocalizer<IdentityService> _localizer;

		const string OBJECT_IDENTIFIER_CLAIM_TYPE = "http://schemas.microsoft.com/identity/claims/objectidentifier";
		const int CACHE_DEFAULT_EXPIRATION_HOURS = 1;
		const string CACHE_KEY_MY_PROFILE_FORMAT = "MyProfile_{0}";
		const string CACHE_KEY_MY_PROFILE_PIC_FORMAT = "MyProfile_Pic_{0}";
		const string CACHE_KEY_USER_PROFILE_FORMAT = "UserProfile_{0}";
		const string TEXT_GRAPH_USER_NOT_FOUND = "TEXT_GRAPH_USER_NOT_FOUND";

		public IdentityService(GraphServiceClient graphServiceClient, IOptions<WebOptions> webOptions, IConfiguration config,
			IHttpContextAccessor httpContextAccessor, ICache cache, IStringLocalizer<IdentityService> localizer)
		{
			_graphServiceClient = graphServiceClient;
			_webOptions = webOptions.Value;
			_config = config;
			_httpContextAccessor = httpContextAccessor;
			_cache = cache;
			_localizer = localizer;
		}

		/// <summary>
		/// Gets the users ID based on the identified user.
		/// </summary>
		/// <returns>The GUID associated with the user, or an empty GUID when there is no identified user.</returns>
		public Task<Guid> GetMyUserID()
		{
			try
			{
				// Any failure here, including a missing object id claim or an unparsable value, is
				// swallowed and yields Guid.Empty, so callers must treat Guid.Empty as "no user".
				if (_httpContextAccessor.HttpContext.User.Identity.IsAuthenticated)
				{
					return Task.FromResult(Guid.Parse(_httpContextAccessor.HttpContext.User.Claims.First(x => x.Type == OBJECT_IDENTIFIER_CLAIM_TYPE).Value));
				}
				else
				{
					throw new IdentityChallengeException("The user is not authenticated.");
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return Task.FromResult(Guid.Empty);
			}
		}

		/// <summary>
		/// Method to retrieve and cache the user's profile. If user's profile is in cache, it will be returned from cache instead of hitting the graph.
		/// </summary>
		/// <returns>A user profile</returns>
		private async Task<User> GetMyUserProfile()
		{
			// With no identified user the key becomes "MyProfile_" plus the empty GUID, and
			// GetUserByID is then called with Guid.Empty.
			var cacheKey = string.Format(CACHE_KEY_MY_PROFILE_FORMAT, await GetMyUserID());
			var profile = await _cache.Get<User>(cacheKey);
			if (profile == null)
			{
				try
				{
					var userID = await GetMyUserID();
					profile = await GetUserByID(userID);
					// The value is cached again in the UserProfile entry by GetUserByID, so one
					// lookup fills two keys with the same one-hour expiry.
					await _cache.Set(cacheKey, profile, DateTime.Now.AddHours(CACHE_DEFAULT_EXPIRATION_HOURS));
				}
				catch (Exception ex)
				{
					throw ex;
				}

			}
			// Re-reads the cache instead of returning the local value, so the result is what
			// survived the JSON round trip; if the cache drops the entry, this returns null.
			return await _cache.Get<User>(cacheKey);
		}

		/// <summary>
		/// Method to get the logged in user's department from ad.
		/// </summary>
		/// <returns>Users department as a string.</returns>
		public async Task<string> GetMyDepartment()
		{
			var profile = await GetMyUserProfile();
			return profile.Department;
		}

		/// <summary>
		/// Method to get the logged in user's name from ad.
		/// </summary>
		/// <returns>Users name as a string.</returns>
		public async Task<string> GetMyName()
		{
			var profile = await GetMyUserProfile();
			return profile.GivenName + " " + profile.Surname;
		}

		/// <summary>
		/// Method to retrieve user initials from the logged in user for use in generating default images,etc.
		/// </summary>
		/// <returns>string of initials for user, ex: JD</returns>
		public async Task<string> GetMyInitials()
		{
			var profile = await GetMyUserProfile();
			// Throws when either name part is null or empty, since Substring(0, 1) needs at least
			// one character.
			return profile.GivenName.Substring(0, 1) + profile.Surname.Substring(0, 1);
		}

		/// <summary>
		/// Method to retrieve the users profile pic from graph and cache it.
		/// </summary>
		/// <returns>base64 encoded version of user's graph profile image.</returns>
		public async Task<string> GetMyProfileImageBase64()
		{
			var cachekey = string.Format(CACHE_KEY_MY_PROFILE_PIC_FORMAT, await GetMyUserID());
			var imageString = await _cache.Get<string>(cachekey);

			if (imageString == null)
			{
				try
				{
					var photoStream = await _graphServiceClient.Me.Photo.Content.Request().GetAsync();
					// The cast assumes Graph hands back a MemoryStream; any other stream type
					// throws and falls into the blank-picture branch below.
					var photoByte = ((MemoryStream)photoStream).ToArray();
					await _cache.Set(cachekey, Convert.ToBase64String(photoByte), DateTime.Now.AddHours(CACHE_DEFAULT_EXPIRATION_HOURS));
				}
				catch (Exception)
				{
					// Any failure reading the Graph photo, including a user with no photo, caches
					// the embedded blank image under the same key, so the fallback is served for
					// the next hour.
					try
					{
						var assembly = typeof(IdentityService).Assembly;
						using (var blankProfilePicStream = assembly.GetManifestResourceStream("GALBERIX.ISQM.Core.Resources.blank_profile.jpg"))
						{
							var ms = new MemoryStream();
							blankProfilePicStream.CopyTo(ms);
							var photoByte = ms.ToArray();
							await _cache.Set(cachekey, Convert.ToBase64String(photoByte), DateTime.Now.AddHours(CACHE_DEFAULT_EXPIRATION_HOURS));
							return Convert.ToBase64String(photoByte);
						}
					}
					catch (Exception exception)
					{
						throw exception;
					}
				}
			}
			return await _cache.Get<string>(cachekey);
		}

		/// <summary>
		/// Method to get the current user's job title
		/// </summary>
		/// <returns>string</returns>
		public async Task<string> GetMyTitle()
		{
			var userProfile = await GetMyUserProfile();
			return userProfile.JobTitle;
		}

		/// <summary>
		/// Get a user by their object id as a graph object. This will retreieve from cache if we already have the user profile cached.
		/// </summary>
		/// <param name="id">Object Id</param>
		/// <returns>User</returns>
		public async Task<User> GetUserByID(Guid id)
		{
			var cachekey = string.Format(CACHE_KEY_USER_PROFILE_FORMAT, id);
			var profile = await _cache.Get<User>(cachekey);

			if (profile == null)
			{
				try
				{
					// Only these fields are requested, so other User properties stay null in both
					// the result and the cached copy.
					var user = await _graphServiceClient.Users[id.ToString()].Request().Select(u => new
					{
						u.Id,
						u.DisplayName,
						u.Mail,
						u.GivenName,
						u.Surname,
						u.Photo,
						u.JobTitle,
						u.Department
					}).GetAsync();
					await _cache.Set(cachekey, user, DateTime.Now.AddHours(CACHE_DEFAULT_EXPIRATION_HOURS));
				}
				catch (ServiceException serviceException)
				{
					// Matched on the message text, so a Graph error naming the missing resource is
					// turned into NotFoundException with a localized message that takes the id as
					// argument.
					if (serviceException.Message.Contains("Request_ResourceNotFound"))
						throw new NotFoundException($"{_localizer[TEXT_GRAPH_USER_NOT_FOUND, id]}", serviceException);
					throw serviceException;
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
			return await _cache.Get<User>(cachekey);
		}

		/// <summary>
		/// Method to look up a user by their object id and throw an exception if they do not exist in graph.
		/// </summary>
		/// <exception cref="NotFoundException">If user is not found in graph.</exception>
		public async Task ValidateUserExistsByID(Guid id)
		{
			// The result is discarded; the lookup is only for its NotFoundException and it also
			// warms the cache.
			await GetUserByID(id);
		}

		/// <summary>
		/// Method to query the Graph for a list of users by email.
		/// </summary>
		/// <returns>A list of users filtered by email. Returns empty list if no match.</returns>
		public async Task<IEnumerable<User>> SearchUser(string searchString)
		{
			List<User> results = null;
			// Single quotes are doubled so the search text stays inside the OData string literal;
			// a null search string produces startswith(mail,'').
			var filterString = $"startswith(mail,'{searchString?.Replace("'", "''")}')";

			try
			{
				var result = await _graphServiceClient.Users.Request().Filter(filterString).Select(u => new
				{
					u.Id,
					u.Mail,
					u.DisplayName
				}).GetAsync();
				results = result.ToList();
			}
			catch (Exception ex)
			{
				//a challenge for a user who is not signed on or has no permissions is thrown further up the method stack
				if (ex.InnerException?.GetType() == typeof(MicrosoftIdentityWebChallengeUserException)) throw ex;

				try
				{
					// Retries with an exact, lower-cased mail match; a null search string throws
					// here and lands in the catch below.
					filterString = $"mail eq '{searchString.ToLower().Replace("'", "''")}'";
					var result = await _graphServiceClient.Users.Request().Filter(filterString).Select(u => new
					{
						u.Id,
						u.Mail
					}).GetAsync();
					results = result.ToList();
				}
				catch (Exception)
				{
					//build an empty user object so that the front end will respond to no results
					results = new List<User>() { new User { DisplayName = "Unknown User.", Surname = "" } };
					Trace.WriteLine(ex);
				}
			}

			return results;
		}
	}
}
