/*
 * One menu entry: its label, icon path, link and active flag.
 */
namespace GALBERIX.ISQM.Site.Models
{
   public class NavItem
   {
      public string IconURL { get; set; }

      public string Text { get; set; }

      public string Href { get; set; }
      public bool IsActive { get; set; }


   }
}
