// Stand-in for Microsoft Graph (the v4 Microsoft.Graph client): answers the calls the project makes from a
// directory JSON file of users (see README) instead of graph.microsoft.com.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// The directory: the users of one JSON file (an array of { id, displayName, mail, givenName, surname,
    /// jobTitle, department }), read on every request.
    /// </summary>
    public class GraphServiceClient
    {
        private readonly string _directoryFile;

        public GraphServiceClient(string directoryFile)
        {
            _directoryFile = directoryFile;
        }

        /// <summary>
        /// The signed-in user.
        /// </summary>
        public UserRequestBuilder Me => new UserRequestBuilder(this, "me");

        public GraphServiceUsersCollectionRequestBuilder Users => new GraphServiceUsersCollectionRequestBuilder(this);

        internal List<User> ReadDirectory() => JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(_directoryFile));
    }

    public class GraphServiceUsersCollectionRequestBuilder
    {
        private readonly GraphServiceClient _client;

        internal GraphServiceUsersCollectionRequestBuilder(GraphServiceClient client)
        {
            _client = client;
        }

        public UserRequestBuilder this[string id] => new UserRequestBuilder(_client, id);

        public GraphServiceUsersCollectionRequest Request() => new GraphServiceUsersCollectionRequest(_client);
    }

    public class GraphServiceUsersCollectionRequest
    {
        private readonly GraphServiceClient _client;
        private Func<User, bool> _filter = user => true;
        private Func<User, object> _select;

        internal GraphServiceUsersCollectionRequest(GraphServiceClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Takes the two filters the project sends: startswith(mail,'…') and mail eq '…' (both ignore case,
        /// as Graph does). Any other filter fails as Graph fails an unsupported query.
        /// </summary>
        public GraphServiceUsersCollectionRequest Filter(string value)
        {
            var startsWith = Regex.Match(value, @"^startswith\(mail,'(.*)'\)$");
            var equals = Regex.Match(value, @"^mail eq '(.*)'$");
            if (startsWith.Success)
                _filter = user => user.Mail?.StartsWith(startsWith.Groups[1].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase) == true;
            else if (equals.Success)
                _filter = user => string.Equals(user.Mail, equals.Groups[1].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase);
            else
                throw new ServiceException($"Code: Request_UnsupportedQuery\nMessage: Unsupported or invalid query filter clause specified: '{value}'.");
            return this;
        }

        public GraphServiceUsersCollectionRequest Select(Expression<Func<User, object>> selectExpression)
        {
            _select = selectExpression.Compile();
            return this;
        }

        public Task<GraphServiceUsersCollectionPage> GetAsync()
        {
            var page = new GraphServiceUsersCollectionPage();
            page.AddRange(_client.ReadDirectory().Where(_filter).Select(user => user.Selected(_select)));
            return Task.FromResult(page);
        }
    }

    public class GraphServiceUsersCollectionPage : List<User> { }

    public class UserRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _id;

        internal UserRequestBuilder(GraphServiceClient client, string id)
        {
            _client = client;
            _id = id;
        }

        public ProfilePhotoRequestBuilder Photo => new ProfilePhotoRequestBuilder(_id);

        public UserRequest Request() => new UserRequest(_client, _id);
    }

    public class UserRequest
    {
        private readonly GraphServiceClient _client;
        private readonly string _id;
        private Func<User, object> _select;

        internal UserRequest(GraphServiceClient client, string id)
        {
            _client = client;
            _id = id;
        }

        public UserRequest Select(Expression<Func<User, object>> selectExpression)
        {
            _select = selectExpression.Compile();
            return this;
        }

        public Task<User> GetAsync()
        {
            var user = _client.ReadDirectory().FirstOrDefault(u => string.Equals(u.Id, _id, StringComparison.OrdinalIgnoreCase));
            if (user == null)
                throw new ServiceException($"Code: Request_ResourceNotFound\nMessage: Resource '{_id}' does not exist or one of its queried reference-property objects are not present.");
            return Task.FromResult(user.Selected(_select));
        }
    }

    public class ProfilePhotoRequestBuilder
    {
        private readonly string _id;

        internal ProfilePhotoRequestBuilder(string id)
        {
            _id = id;
        }

        public ProfilePhotoContentRequestBuilder Content => new ProfilePhotoContentRequestBuilder(_id);
    }

    public class ProfilePhotoContentRequestBuilder
    {
        private readonly string _id;

        internal ProfilePhotoContentRequestBuilder(string id)
        {
            _id = id;
        }

        public ProfilePhotoContentRequest Request() => new ProfilePhotoContentRequest(_id);
    }

    public class ProfilePhotoContentRequest
    {
        private readonly string _id;

        internal ProfilePhotoContentRequest(string id)
        {
            _id = id;
        }

        /// <summary>
        /// The directory file holds no photos, so this answers as Graph does for a user without one.
        /// </summary>
        public Task<Stream> GetAsync()
            => throw new ServiceException($"Code: ImageNotFound\nMessage: The photo of '{_id}' wasn't found.");
    }

    public class User
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public ProfilePhoto Photo { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }

        /// <summary>
        /// A copy holding only the properties the select names, as Graph returns only the fields asked for.
        /// </summary>
        internal User Selected(Func<User, object> select)
        {
            if (select == null) return this;
            var selected = new User();
            var picked = select(this);
            foreach (var property in picked.GetType().GetProperties())
                typeof(User).GetProperty(property.Name)?.SetValue(selected, property.GetValue(picked));
            return selected;
        }
    }

    public class ProfilePhoto { }

    /// <summary>
    /// A failed Graph request; the message holds Graph's error code and text.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message) { }
    }
}
