namespace GALBERIX.ISQM.Domain.Validations
{
    /// <summary>
    /// Object names the services' authorization attributes refer to.
    /// </summary>
    public static class ObjectValidationConstants
    {
        public const string RiskManagementObjectName = "RiskManagement";
    }
}
