/*
 * Report data for one test: status, dates, testers and the findings, responses, risks and scope
 * items linked to it.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.ISQM.Domain.Report
{
    public class TestData
    {
        public Guid ID { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public string Description { get; set;  }
        public TestStatusEnum Status { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string AdditionalInformation { get; set; }
        /// <summary>
        /// Testers is a single string, not a list of users.
        /// </summary>
        public string Testers { get; set; }
        /// <summary>
        /// The linked collections can refer back to TestData through ResponseData and RiskData.
        /// </summary>
        public IEnumerable<FindingData> Findings { get; set; }
        public IEnumerable<ResponseData> Responses { get; set; }
        public IEnumerable<RiskData> Risks { get; set; }
        public IEnumerable<ComponentData> Components { get; set; }
        public IEnumerable<ProcessData> Processes { get; set; }
        public IEnumerable<ObjectiveData> Objectives { get; set; }
    }
}
