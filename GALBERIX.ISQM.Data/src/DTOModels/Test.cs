/*
 * One test within an evaluation period: identifier, name, schedule dates, status, effectiveness
 * results, notes, audit fields, and its files, reviewers and testers. The constructor starts each
 * of the three child sets empty, so they can be added to at once.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class Test
    {
        public Test()
        {
            TestFiles = new HashSet<TestFile>();
            TestReviewers = new HashSet<TestReviewer>();
            TestTesters = new HashSet<TestTester>();
        }

        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Every schedule date is nullable, so a test can be saved with none of them set.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public DateTime? ClosedDate { get; set; }
        public bool SelfMonitored { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// These nullable booleans keep null distinct from an explicit false, so an unanswered
        /// result is never read as a negative one.
        /// </summary>
        public bool? DesignEffectiveness { get; set; }
        public bool? OperatingEffectiveness { get; set; }
        public bool? Conclusion { get; set; }
        public string AdditionalInformation { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual ICollection<TestFile> TestFiles { get; set; }
        public virtual ICollection<TestReviewer> TestReviewers { get; set; }
        public virtual ICollection<TestTester> TestTesters { get; set; }
    }
}
