using Microsoft.Extensions.Localization;

namespace GALBERIX.ISQM.Core.Resources
{
    /// <summary>
    /// This class is needed when using SharedResource to abstract the work of finding the common assembly that holds
    /// a single shared set of resource files.
    /// https://docs.microsoft.com/en-us/aspnet/core/fundamentals/localization?view=aspnetcore-3.1#using-a-class-to-represent-the-resource-scope
    /// </summary>
    public class SharedTranslations
    {
    }
}
