using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.StatusView
{
    /// <summary>
    /// One status-view row. Only the fields relevant to the row kind are expected to be filled, and
    /// the others may stay null.
    /// </summary>
    public class StatusViewData
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Used for objective count, process count, requirement count, etc
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// ID lists let the client drill into the items behind each figure.
        /// </summary>
        public IEnumerable<Guid> ObjectiveIDs { get; set; }

        public IEnumerable<Guid> ProcessIDs { get; set; }

        public IEnumerable<Guid> RequirementIDs { get; set; }

        /// <summary>
        /// Bar Data List
        /// </summary>
        public IEnumerable<BarGraphSegment> RiskBarGraphData { get; set; }

        /// <summary>
        /// Guid List of Tests with Status = Not Started.
        /// </summary>
        public IEnumerable<Guid> TestStatus_NotStartedIDs { get; set; }

        /// <summary>
        /// Guid List of Tests with Status = In Progress.
        /// </summary>
        public IEnumerable<Guid> TestStatus_InProgressIDs { get; set; }

        /// <summary>
        /// Guid List of Tests with Status = Ready For Review.
        /// </summary>
        public IEnumerable<Guid> TestStatus_ReadyForReviewIDs { get; set; }

        /// <summary>
        /// Guid List of Tests with Status = Reviewed.
        /// </summary>
        public IEnumerable<Guid> TestStatus_ReviewedIDs { get; set; }

        /// <summary>
        /// Guid List of Tests with Status = Completed.
        /// </summary>
        public IEnumerable<Guid> TestStatus_CompletedIDs { get; set; }

        /// <summary>
        /// Guid List of Tests with Status = Closed.
        /// </summary>
        public IEnumerable<Guid> TestStatus_ClosedIDs { get; set; }

        /// <summary>
        /// Tests flagged as overdue. This list can overlap the per-status lists, since overdue is
        /// not one of the statuses above.
        /// </summary>
        public IEnumerable<Guid> TestStatus_OverdueIDs { get; set; }

        /// <summary>
        /// Guid List of Findings of isFinding = true.
        /// </summary>
        public IEnumerable<Guid> Finding_FindingIDs { get; set; }

        /// <summary>
        /// Guid List of Findings of isFinding = false.
        /// </summary>
        public IEnumerable<Guid> Finding_DeficiencyIDs { get; set; }

        /// <summary>
        /// Guid List of Responses with ResponseType = Policy.
        /// </summary>
        public IEnumerable<Guid> ResponseType_PolicyIDs { get; set; }

        /// <summary>
        /// Guid List of Responses with ResponseType = Procedure.
        /// </summary>
        public IEnumerable<Guid> ResponseType_ProcedureIDs { get; set; }

        /// <summary>
        /// Guid List of Responses with ResponseType = Control.
        /// </summary>
        public IEnumerable<Guid> ResponseType_ControlIDs { get; set; }
    }
}
