namespace GALBERIX.ISQM.Logic.Attributes
{
    /// <summary>
    /// Rights named by <see cref="AuthorizeRightAttribute"/>
    /// </summary>
    public static class PermissionRightConstants
    {
        public const string Edit = "Edit";
    }
}
