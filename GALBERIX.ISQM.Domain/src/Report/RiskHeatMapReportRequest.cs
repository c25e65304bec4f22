/*
 * Filters for the heat map: one evaluation period and optional component, process and objective ID
 * lists.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class RiskHeatMapReportRequest
    {
        public Guid EvaluationPeriodID { get; set; }
        public IEnumerable<Guid> ComponentIDs { get; set; }
        public IEnumerable<Guid> ProcessIDs { get; set; }
        public IEnumerable<Guid> ObjectiveIDs { get; set; }
    }
}
