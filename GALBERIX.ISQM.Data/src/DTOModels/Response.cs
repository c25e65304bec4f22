/*
 * Holds a response in an evaluation period. It records the response's type, details, external
 * document reference and whether it is specific, plus when and why it was implemented and,
 * optionally, deactivated. It also records the information system and the information produced by
 * a system, the frequency, and optional automation and prevention codes. It links back to its
 * EvaluationPeriod, and its owners sit in ResponseOwners, which starts empty.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class Response
    {
        public Response()
        {
            ResponseOwners = new HashSet<ResponseOwner>();
        }

        public Guid Id { get; set; }
        public Guid EvaluationPeriodId { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Description { get; set; }
        public int ResponseType { get; set; }
        public string ResponseDetails { get; set; }
        public string ExternalDocumentReference { get; set; }
        public bool IsSpecificResponse { get; set; }
        public DateTime ImplementationDate { get; set; }
        public string ImplementationReason { get; set; }
        /// <summary>
        /// DeactivationDate is nullable while ImplementationDate is not, so a response always holds
        /// an implementation date but may have no deactivation.
        /// </summary>
        public DateTime? DeactivationDate { get; set; }
        public string DeactivationReason { get; set; }
        public string InformationProducedBySystem { get; set; }
        public string InformationSystem { get; set; }
        public string Frequency { get; set; }
        public int? AutomationType { get; set; }
        public int? PreventionType { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? LastModifiedById { get; set; }
        public DateTime? LastModifiedDate { get; set; }
        public bool IsDeleted { get; set; }

        public virtual EvaluationPeriod EvaluationPeriod { get; set; }
        public virtual ICollection<ResponseOwner> ResponseOwners { get; set; }
    }
}
