using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Requirement in report output. Components may nest the requirement back, forming a cycle.
    /// </summary>
    public class RequirementData
    {
        /// <summary>
        /// Unique identifier of the requirement
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Unique identifier for the component
        /// </summary>
        public Guid ComponentID { get; set; }

        /// <summary>
        /// The name/title of requirement
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The identifier for requirement
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The description for requirement
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Nested collections may be null when not loaded.
        /// </summary>
        public IEnumerable<Standard> Standards { get; set; }

        public IEnumerable<ComponentData> Components { get; set; }

        public IEnumerable<TestData> Tests { get; set; }

        public IEnumerable<FindingData> Findings { get; set; }

        public IEnumerable<ResponseData> Responses { get; set; }
    }
}
