/*
 * Export form of a test. It names the test's response and gives self-monitoring, status, design
 * and operating effectiveness, conclusion, testers, reviewers, dates and related findings as text,
 * with audit fields and a detail-page link.
 */
using System;

namespace GALBERIX.ISQM.Domain.Export
{
    public class ExportTest
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string ResponseName{ get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string SelfMonitored { get; set; }
        public string Status { get; set; }
        public string DesignEffectiveness { get; set; }
        public string OperatingEffectiveness { get; set; }
        public string Conclusion { get; set; }
        public string AdditionalInformation { get; set; }
        public string Testers { get; set; }
        public string Reviewers { get; set; }
        /// <summary>
        /// The start, due and completed dates are strings, while the audit dates stay DateTime?.
        /// </summary>
        public string StartDate { get; set; }
        public string DueDate { get; set; }
        public string CompletedDate { get; set; }
        public string RelatedFindingNames { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public string LinkToItemDetailPage { get; set; }
    }
}
