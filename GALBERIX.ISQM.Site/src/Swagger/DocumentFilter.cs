using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Linq;

namespace GALBERIX.ISQM.Site.Swagger
{
    /// <summary>
    /// Create class for swagger removing visibility to all Microsoft based endpoints.
    /// </summary>
    public class DocumentFilter : IDocumentFilter
    {
        /// <summary>
        /// Remove endpoints based on key containing Microsoft.
        /// </summary>
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            // Match is a case-sensitive substring test on the route key, so any path containing
            // "Microsoft" anywhere is dropped.
            var paths = swaggerDoc.Paths.Where(x => x.Key.Contains("Microsoft"));

            // Operations and schemas elsewhere in the document are left untouched.
            foreach (var path in paths)
                swaggerDoc.Paths.Remove(path.Key);
        }
    }
}
