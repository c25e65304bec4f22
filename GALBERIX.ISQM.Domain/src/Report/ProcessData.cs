using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Process in report output, with nested risks and responses that may be null.
    /// </summary>
    public class ProcessData
    {
        /// <summary>
        /// Unique identifier for the process
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// The name/title of process
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The identifier for process
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The description of process
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The narrative for process
        /// </summary>
        public string Narrative { get; set; }

        /// <summary>
        /// Unique identifier for the component
        /// </summary>
        public Guid ComponentID { get; set; }

        /// <summary>
        /// May be null when not loaded.
        /// </summary>
        public IEnumerable<RiskData> Risks { get; set; }

        public IEnumerable<ResponseData> Responses { get; set; }
    }
}
