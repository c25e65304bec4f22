/*
 * Filters for the test status view: an evaluation period, past-due and findings switches, an
 * optional tester and status, and scope ID lists.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class TestStatusViewReportRequest
    {
        public Guid EvaluationPeriodID { get; set; }

        public bool PastDue { get; set; }

        public bool IncludeFindings { get; set; }

        /// <summary>
        /// TesterID and TestStatus are nullable, so either can be left unset.
        /// </summary>
        public Guid? TesterID { get; set; }

        public TestStatusEnum? TestStatus { get; set; }

        public IEnumerable<Guid> ComponentIDs { get; set; }

        public IEnumerable<Guid> ProcessIDs { get; set; }

        public IEnumerable<Guid> ObjectiveIDs { get; set; }
    }
}
