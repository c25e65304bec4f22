/*
 * One row of the test status table, combining a test, its response and a finding as display text.
 */
using System;

namespace GALBERIX.ISQM.Domain.Report
{
    public class TestStatusViewReportTableRow
    {
        public string Test { get; set; }
        public string TestDescription { get; set; }
        /// <summary>
        /// The test, response and finding IDs are nullable, so a row can lack any of them.
        /// </summary>
        public Guid? TestID { get; set; }
        public string Owner { get; set; }
        public string Response { get; set; }
        public string ResponseDescription { get; set; }
        public Guid? ResponseID { get; set; }
        /// <summary>
        /// The dates are carried as preformatted strings, not DateTime values.
        /// </summary>
        public string Due { get; set; }
        public string Started { get; set; }
        public string Completed { get; set; }
        public string Status { get; set; }
        public string Finding { get; set; }
        public string FindingDescription { get; set; }
        public Guid? FindingID { get; set; }
    }
}
