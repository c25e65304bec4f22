/*
 * Turns lists of ResponseData into report chart and table shapes. Each bar graph helper counts
 * responses by one enum property and returns one segment per chosen enum value, tagged with the
 * graph it belongs to. The row builder copies one response into a flat table row, with display
 * text for its enum fields. The helpers read only their arguments and share no state; the injected
 * services sit in fields set once by the constructor.
 */
using AutoMapper;
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Report;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALBERIX.ISQM.Data
{
    public partial class ReportRepository : IReportRepository
    {
        private readonly IConnectionStringService _connectionStringService;
        private readonly IMapper _mapper;
        private readonly IApplicationSettingRepository _applicationSettingRepository;
        private readonly IDefaultRepository _defaultRepository;
        private IStringLocalizer<SharedTranslations> _sharedLocalizer;
        private const string MANUAL_IT_DEPENDENT = "MANUAL_IT_DEPENDENT";

        /// <summary>
        /// Only stores the injected dependencies; no argument is checked, so a null service is kept
        /// as null.
        /// </summary>
        public ReportRepository(
            IConnectionStringService connectionStringService,
            IMapper mapper,
            IApplicationSettingRepository applicationSettingRepository,
            IStringLocalizer<SharedTranslations> sharedLocalizer,
            IDefaultRepository defaultRepository)
        {
            _connectionStringService = connectionStringService;
            _mapper = mapper;
            _defaultRepository = defaultRepository;
            _applicationSettingRepository = applicationSettingRepository;
            _sharedLocalizer = sharedLocalizer;
        }
		
		//functions to structure the data passed into the bar graphs for response count data
		private IEnumerable<BarGraphSegment> GeneratePreventativeVsDetectiveResponseBarGraphData(List<ResponseData> totalResponses)
        {
            var barGraphSegmentList = new List<BarGraphSegment>();
            // Each response is tested against one PreventionType value at a time, so responses
            // with another or unset value fall into neither count and the two values can sum to
            // less than totalResponses.Count; for example 3 Preventative, 1 Detective and 2 unset
            // responses give "3" and "1".
            var preventiveCount = totalResponses.Count(responseData => responseData.PreventionType == PreventionTypeEnum.Preventative).ToString();
            var detectiveCount = totalResponses.Count(responseData => responseData.PreventionType == PreventionTypeEnum.Detective).ToString();

            // Both segments are added in this fixed order even when a count is zero, so an empty
            // list still yields two segments valued "0"; Value carries the count as text, and
            // ObjectType marks which graph each segment belongs to.
            barGraphSegmentList.Add(new BarGraphSegment { Label = PreventionTypeEnum.Preventative.EnumToString(), Value = preventiveCount, ObjectType = BarGraphSegmentObjectTypeEnum.PreventativeVsDetectiveResponseBarGraphData });
            barGraphSegmentList.Add(new BarGraphSegment { Label = PreventionTypeEnum.Detective.EnumToString(), Value = detectiveCount, ObjectType = BarGraphSegmentObjectTypeEnum.PreventativeVsDetectiveResponseBarGraphData });

            return barGraphSegmentList;
        }
        private IEnumerable<BarGraphSegment> GenerateCumulativeResponseBarGraphData(List<ResponseData> totalResponses)
        {
            var barGraphSegmentList = new List<BarGraphSegment>();

            // Only Policy, Procedure and Control are counted; a response has a single
            // ResponseType, so it lands in at most one of the three counts, and any other type is
            // left out.
            var responseTypeCountBfr = totalResponses.Count(responseData => responseData.ResponseType == ResponseTypeEnum.Policy).ToString();
            var responseTypeCountControlDesign = totalResponses.Count(resp => resp.ResponseType == ResponseTypeEnum.Procedure).ToString();
            var responseTypeCountControlOperation = totalResponses.Count(resp => resp.ResponseType == ResponseTypeEnum.Control).ToString();

            // Three segments in the order Policy, Procedure, Control, each labelled with its enum
            // text and tagged for the cumulative graph.
            barGraphSegmentList.Add(new BarGraphSegment { Label = ResponseTypeEnum.Policy.EnumToString(), Value = responseTypeCountBfr, ObjectType = BarGraphSegmentObjectTypeEnum.CumulativeResponseBarGraphData});
            barGraphSegmentList.Add(new BarGraphSegment { Label = ResponseTypeEnum.Procedure.EnumToString(), Value = responseTypeCountControlDesign, ObjectType = BarGraphSegmentObjectTypeEnum.CumulativeResponseBarGraphData});
            barGraphSegmentList.Add(new BarGraphSegment { Label = ResponseTypeEnum.Control.EnumToString(), Value = responseTypeCountControlOperation, ObjectType = BarGraphSegmentObjectTypeEnum.CumulativeResponseBarGraphData});

            return barGraphSegmentList;
        }
        private IEnumerable<BarGraphSegment> GenerateManualVsAutomatedResponseBarGraphData(List<ResponseData> totalResponses)
        {
            var barGraphSegmentList = new List<BarGraphSegment>();

            // Same counting as the other graphs, written as Where followed by Count; unset
            // automation types appear in none of the three values, and segments follow the order
            // Manual, Automated, ManualITDependent.
            var manual = totalResponses.Where(resp => resp.AutomationType == AutomationTypeEnum.Manual).Count().ToString();
            var iTApplicationControl = totalResponses
               .Where(resp => resp.AutomationType == AutomationTypeEnum.Automated)
               .Count()
               .ToString();
            var iTDependentManual = totalResponses.Where(resp => resp.AutomationType == AutomationTypeEnum.ManualITDependent).Count().ToString();
            
            barGraphSegmentList.Add(new BarGraphSegment { Label = AutomationTypeEnum.Manual.EnumToString(), Value = manual, ObjectType = BarGraphSegmentObjectTypeEnum.ManualVsAutomatedResponseBarGraphData});
            barGraphSegmentList.Add(new BarGraphSegment { Label = AutomationTypeEnum.Automated.EnumToString(), Value = iTApplicationControl, ObjectType = BarGraphSegmentObjectTypeEnum.ManualVsAutomatedResponseBarGraphData});
            barGraphSegmentList.Add(new BarGraphSegment { Label = AutomationTypeEnum.ManualITDependent.EnumToString(), Value = iTDependentManual, ObjectType = BarGraphSegmentObjectTypeEnum.ManualVsAutomatedResponseBarGraphData});

            return barGraphSegmentList;
        }
        /// <summary>
        /// Builds one table row from one response, with manualITDependent as caller-supplied
        /// display text for that automation type.
        /// </summary>
        private ResponseReportTableRow GenerateResponseReportRow(ResponseData response, string manualITDependent)
        {
            // Plain fields are copied unchanged. ManualITDependent responses get manualITDependent
            // verbatim. Any other automation type and the prevention type become enum text passed
            // through ToSentence(true). A null value stays null through the ?. operator.
            return new ResponseReportTableRow()
            {
                ID = response.ID,
                Identifier = response.Identifier,
                Name = response.Name,
                Description = response.Description,
                ResponseType = response.ResponseType.EnumToString(),
                ResponseDetails = response.ResponseDetails,
                Frequency = response.Frequency,
                IsSpecificResponse = response.IsSpecificResponse,
                InformationProducedBySystem = response.InformationProducedBySystem,
                InformationSystem = response.InformationSystem,
                AutomationType = response.AutomationType == AutomationTypeEnum.ManualITDependent ? manualITDependent : response.AutomationType?.EnumToString().ToSentence(true),
                PreventionType = response.PreventionType?.EnumToString().ToSentence(true)
            };
        }
    }
}
