/*
 * Wraps the risks for the risk-response matrix, each carrying its own responses.
 */
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class RiskResponseMatrix
    {
        public IEnumerable<RiskData> RiskData { get; set; }
    }
}
