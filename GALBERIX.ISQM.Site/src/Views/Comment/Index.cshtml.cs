/*
 * Razor page model whose empty GET handler lets the page render without loading data.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace GALBERIX.ISQM.Site.Views.Comment
{
    public class IndexModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
