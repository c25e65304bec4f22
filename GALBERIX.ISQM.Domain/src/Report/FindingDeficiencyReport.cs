/*
 * Bundles the findings, deficiencies and remediation details reports into one result, with a
 * single applied-filters string alongside them.
 */
namespace GALBERIX.ISQM.Domain.Report
{
    public class FindingDeficiencyReport
    {
        public string AppliedFilters { get; set; }

        public FindingsReport FindingsReport { get; set; }

        public DeficienciesReport DeficienciesReport { get; set; }

        public RemediationDetailsReport RemediationDetailsReport { get; set; }
    }
}
