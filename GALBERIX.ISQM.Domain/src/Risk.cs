/*
 * Describes a risk in an evaluation period, optionally tied to a process. It keeps possibility of
 * occurrence and significance of effect both as int scores and as optional ids, optional risk
 * level and residual risk level ids, identification and deactivation dates with reasons, owners,
 * and links to objectives, responses, its process, levels, assessments and findings.
 */
namespace GALBERIX.ISQM.Domain
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;

	/// <summary>
	/// Risk that may prevent the system of quality management from achieving its objectives
	/// </summary>
	public class Risk : BaseMetadata
	{
		[Required]
		public Guid ID { get; set; }

		public Guid? ProcessID { get; set; }

		[Required]
		public Guid EvaluationPeriodID { get; set; }

		public Guid? RiskLevelID { get; set; }

		public Guid? ResidualRiskLevelID { get; set; }

		[Required]
		[MaxLength(200)]
		public string Name { get; set; }

		[Required]
		[MaxLength(50)]
		public string Identifier { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// The int score and the nullable id beside it are independent fields; nothing here keeps
		/// them in step, so the id may be null while the score is 0.
		/// </summary>
		public int PossibilityOfOccurrence { get; set; }

		public Guid? PossibilityOfOccurrenceID { get; set; }

		public int SignificanceOfEffect { get; set; }

		public Guid? SignificanceOfEffectID { get; set; }

		/// <summary>
		/// Required strings reject null and, by default, empty or whitespace-only values.
		/// </summary>
		[Required]
		public string AssessmentRationale { get; set; }

		[Required]
		public DateTime IdentificationDate { get; set; }

		[Required]
		public string IdentificationReason { get; set; }

		public DateTime? DeactivationDate { get; set; }

		public string DeactivationReason { get; set; }

		[Required]
		public IEnumerable<Owner> Owners { get; set; }

		public IEnumerable<RelatedItem> RelatedObjectives { get; set; }

		public IEnumerable<RelatedItem> RelatedResponses { get; set; }

		/// <summary>
		/// Single links mirroring the nullable id fields above, each carrying a name and identifier
		/// as well as the id.
		/// </summary>
		public RelatedItem RelatedProcess { get; set; }

		public RelatedItem RelatedRiskLevel { get; set; }

		public RelatedItem RelatedResidualRiskLevel { get; set; }

		public RelatedItem RelatedPossibilityOfOccurrence { get; set; }

		public RelatedItem RelatedSignificanceOfEffect { get; set; }

		public IEnumerable<RelatedItem> RelatedFindings { get; set; }
	}
}
