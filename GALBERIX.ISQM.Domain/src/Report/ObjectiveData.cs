using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    /// <summary>
    /// Objective in report output. It nests components, risks and responses, and components can
    /// nest objectives back.
    /// </summary>
    public class ObjectiveData
    {
        /// <summary>
        /// Unique identifier for the objective
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// The name/title of objective
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The identifier for objective
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The description of objective
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Unique identifier for the component
        /// </summary>
        public Guid ComponentID { get; set; }

        /// <summary>
        /// May be null when not loaded.
        /// </summary>
        public IEnumerable<ComponentData> Components { get; set; }

        public IEnumerable<RiskData> Risks { get; set; }

        public IEnumerable<ResponseData> Responses { get; set; }
    }
}
