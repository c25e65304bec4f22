using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Component in report output. It nests its processes, objectives, requirements and findings,
    /// and those can point back to components, so the graph can cycle.
    /// </summary>
    public class ComponentData
    {
        /// <summary>
        /// Unique identifier for the component
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Unique identifier for the evaluation period
        /// </summary>
        public Guid EvaluationPeriodID { get; set; }

        /// <summary>
        /// Display only number of the component
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// The name/title of the component
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description of the component
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Nested collections may be null when not loaded for a given report.
        /// </summary>
        public IEnumerable<ProcessData> Processes { get; set; }

        public IEnumerable<ObjectiveData> Objectives { get; set; }

        public IEnumerable<RequirementData> Requirements { get; set; }

        public IEnumerable<FindingData> Findings { get; set; }
    }
}
