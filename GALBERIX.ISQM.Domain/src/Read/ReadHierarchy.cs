/*
 * Models the read-only tree that a hierarchy view returns. Components are at the root and hold
 * processes, objectives, requirements and findings. Processes and objectives hold risks, risks and
 * requirements hold responses, and responses hold tests. Every node inherits ReadHierarchyBase, so
 * any level can be walked with the same fields.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Read
{
    /// <summary>
    /// The root, with components as the top level.
    /// </summary>
    public class ReadHierarchy
    {
        public IEnumerable<ReadHierarchyComponent> Components { get; set; }
    }

    public class ReadHierarchyComponent : ReadHierarchyBase
    {
        public IEnumerable<ReadHierarchyProcess> Processes { get; set; }
        public IEnumerable<ReadHierarchyObjective> Objectives { get; set; }
        public IEnumerable<ReadHierarchyRequirement> Requirements { get; set; }
        /// <summary>
        /// Findings hang directly off a component and have no children.
        /// </summary>
        public IEnumerable<ReadHierarchyFinding> Findings { get; set; }
    }

    public class ReadHierarchyProcess : ReadHierarchyBase
    {
        public IEnumerable<ReadHierarchyRisk> Risks { get; set; }
    }

    public class ReadHierarchyObjective : ReadHierarchyBase
    {
        /// <summary>
        /// Objectives hold risks, the same as processes.
        /// </summary>
        public IEnumerable<ReadHierarchyRisk> Risks { get; set; }
    }

    public class ReadHierarchyRequirement : ReadHierarchyBase
    {
        /// <summary>
        /// Responses can sit under a requirement as well as under a risk, so the same response type
        /// appears at two places in the tree.
        /// </summary>
        public IEnumerable<ReadHierarchyResponse> Responses { get; set; }
    }

    public class ReadHierarchyRisk : ReadHierarchyBase
    {
        public IEnumerable<ReadHierarchyResponse> Responses { get; set; }
    }

    public class ReadHierarchyResponse : ReadHierarchyBase
    {
        public IEnumerable<ReadHierarchyTest> Tests { get; set; }
    }

    /// <summary>
    /// A leaf; it adds nothing to the base.
    /// </summary>
    public class ReadHierarchyTest : ReadHierarchyBase
    {

    }

    public class ReadHierarchyFinding : ReadHierarchyBase
    {

    }

    /// <summary>
    /// What every level of the tree holds: the item, its type name and its order under the parent.
    /// </summary>
    public class ReadHierarchyBase
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Type is free text with no fixed set of values.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Ordinal gives the position among siblings and can be used to sort child sequences.
        /// </summary>
        public int Ordinal { get; set; }
    }
}
