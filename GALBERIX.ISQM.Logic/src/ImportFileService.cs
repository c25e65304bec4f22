/*
 * Imports an uploaded Excel workbook into an evaluation period, and serves stored import files,
 * the template and instructions workbooks, and the logged import errors. UploadFile turns the
 * upload into a DataSet and loads the period's existing items and lookup lists into instance
 * fields. It then reads each recognised tab row by row through RowReader, keeping only rows that
 * logged no anomaly in per-type lists. After a name check across all tabs, CreateImportItems
 * batch-creates the kept rows parent-first, and each created item joins _existingItems so later
 * children can find it by name. These fields are never cleared, so an instance must run only one
 * upload.
 */
namespace GALBERIX.ISQM.Logic
{
    using AutoMapper;
    using GALBERIX.ISQM.Core;
    using GALBERIX.ISQM.Core.Exceptions;
    using GALBERIX.ISQM.Core.Extensions;
    using GALBERIX.ISQM.Core.Resources;
    using GALBERIX.ISQM.Data;
    using GALBERIX.ISQM.Domain;
    using GALBERIX.ISQM.Domain.Create;
    using GALBERIX.ISQM.Domain.File;
    using GALBERIX.ISQM.Domain.Import;
    using GALBERIX.ISQM.Domain.Read;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Dynamic;
    using System.IO;
    using System.Security.Claims;
    using Microsoft.Extensions.Configuration;
    using System.ComponentModel.DataAnnotations;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// ImportFileService
    /// </summary>
    public partial class ImportFileService : IImportFileService
    {
        #region Fields

        /// <summary>
        /// Injected collaborators: the repository keeps file records and the error log, the blob
        /// service holds file contents, and the per-type item services perform the batch creates
        /// that CreateImportItems drives.
        /// </summary>
        private readonly IImportFileRepository _repository;
        private readonly IBlobService _blobService;
        private readonly IValidationService _validationService;
        private readonly IEvaluationPeriodService _evaluationPeriodService;
        private readonly IApplicationSettingService _applicationSettingService;
        private readonly IApplicationPermissionService _applicationPermissionService;
        private readonly IDefaultService _defaultService;
        private readonly IExportService _exportService;
        private readonly IComponentService _componentService;
        private readonly IProcessService _processService;
        private readonly IObjectiveService _objectiveService;
        private readonly IRequirementService _requirementService;
        private readonly IRiskService _riskService;
        private readonly IResponseService _responseService;
        private readonly ITestService _testService;
        private readonly IMapper _mapper;
        private readonly IStringLocalizer<ImportFileService> _localizer;
        private readonly IStringLocalizer<SharedTranslations> _sharedLocalizer;

        // The state of one import (the service is scoped, so one request imports one workbook).
        private Dictionary<string, List<string>> _importItemNames = new Dictionary<string, List<string>>();
        /// <summary>
        /// Keyed by the FullTypeName_* constants. UploadFile replaces it with the period's
        /// pre-existing items, and CreateItems appends every created item to it.
        /// ValidateNameRelationship, CreateItems, FindItemID and FindRelatedItems index it directly
        /// with [key], so a key the validation service did not return throws KeyNotFoundException
        /// there.
        /// </summary>
        private Dictionary<string, List<ExistingItem>> _existingItems = new Dictionary<string, List<ExistingItem>>();
        /// <summary>
        /// Anomaly messages collected over the whole upload. UploadFile compares its count before
        /// and after each row to decide whether the row is kept. FindItemID adds a message only if
        /// the same text is not already present. The repository receives the list only when it is
        /// non-empty.
        /// </summary>
        private List<string> _importValidationAnomalyLog = new List<string>();
        /// <summary>
        /// The rows accepted per item type, filled by AddImportItem while tabs are read and
        /// consumed by CreateImportItems, which sends them to the item services in list order.
        /// </summary>
        private List<ImportComponent> _importComponents = new List<ImportComponent>();
        private List<ImportObjective> _importObjectives = new List<ImportObjective>();
        private List<ImportProcess> _importProcesses = new List<ImportProcess>();
        private List<ImportRequirement> _importRequirements = new List<ImportRequirement>();
        private List<ImportResponse> _importResponses = new List<ImportResponse>();
        private List<ImportRisk> _importRisks = new List<ImportRisk>();
        private List<ImportTest> _importTests = new List<ImportTest>();
        private Dictionary<string, string> _foundUsers = new Dictionary<string, string>();
        /// <summary>
        /// Lookup lists loaded once at the start of UploadFile, before any tab is read, and kept
        /// for the rest of that import.
        /// </summary>
        private List<Standard> _foundStandards = new List<Standard>();
        private List<RiskLevel> _foundRiskLevels = new List<RiskLevel>();
        private List<PossibilityOfOccurrence> _foundPossibilityOfOccurrences = new List<PossibilityOfOccurrence>();
        private List<SignificanceOfEffect> _foundSignificanceOfEffects = new List<SignificanceOfEffect>();
        /// <summary>
        /// Set at the start of UploadFile from the period being imported into; it stays null until
        /// then.
        /// </summary>
        private EvaluationPeriod _evaluationPeriod;
        /// <summary>
        /// The boolean cell texts listed as accepted, kept here so that both positive and negative
        /// forms can be recognised.
        /// </summary>
        private readonly List<string> _approvedBooleanValues = new List<string> { "1", "0", "yes", "no" };

        // The keys of IValidationService.GetAllPreExistingItemsByEvaluationPeriod.
        private const string FullTypeName_ImportComponent = "GALBERIX.ISQM.Domain.Import.ImportComponent";
        private const string FullTypeName_ImportObjective = "GALBERIX.ISQM.Domain.Import.ImportObjective";
        private const string FullTypeName_ImportProcess = "GALBERIX.ISQM.Domain.Import.ImportProcess";
        private const string FullTypeName_ImportRequirement = "GALBERIX.ISQM.Domain.Import.ImportRequirement";
        private const string FullTypeName_ImportRisk = "GALBERIX.ISQM.Domain.Import.ImportRisk";
        private const string FullTypeName_ImportResponse = "GALBERIX.ISQM.Domain.Import.ImportResponse";
        private const string FullTypeName_ImportTest = "GALBERIX.ISQM.Domain.Import.ImportTest";

        /// <summary>
        /// These are resource keys passed to _localizer or _sharedLocalizer, not the shown text.
        /// Keys with placeholders take arguments. For example, TEXT_FAILED_RELATIONSHIP_MAPPING
        /// receives the tab name, the column name and rowIndex + 1, so the fourth data row (index
        /// 3) is reported as row 4.
        /// </summary>
        private const string TEXT_COMPONENT = "TEXT_COMPONENT";
        private const string TEXT_OBJECTIVE = "TEXT_OBJECTIVE";
        private const string TEXT_PROCESS = "TEXT_PROCESS";
        private const string TEXT_REQUIREMENT = "TEXT_REQUIREMENT";
        private const string TEXT_RESPONSE = "TEXT_RESPONSE";
        private const string TEXT_RISK = "TEXT_RISK";
        private const string TEXT_TEST = "TEXT_TEST";
        private const string TEXT_NEW_COMPONENTS = "TEXT_NEW_COMPONENTS";
        private const string TEXT_NEW_OBJECTIVES = "TEXT_NEW_OBJECTIVES";
        private const string TEXT_NEW_PROCESSES = "TEXT_NEW_PROCESSES";
        private const string TEXT_NEW_REQUIREMENTS = "TEXT_NEW_REQUIREMENTS";
        private const string TEXT_NEW_RESPONSES = "TEXT_NEW_RESPONSES";
        private const string TEXT_NEW_RISKS = "TEXT_NEW_RISKS";
        private const string TEXT_NEW_TESTS = "TEXT_NEW_TESTS";
        private const string TEXT_FAILED_RELATIONSHIP_MAPPING = "TEXT_FAILED_RELATIONSHIP_MAPPING";
        private const string TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST = "TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST";
        private const string TEXT_ZERO_BYTES_READ = "TEXT_ZERO_BYTES_READ";
        private const string TEXT_NO_EXCEL_RAW_DATA = "TEXT_NO_EXCEL_RAW_DATA";
        private const string TEXT_INVALID_VALUE = "TEXT_INVALID_VALUE";
        private const string TEXT_INVALID_DATE = "TEXT_INVALID_DATE";
        private const string TEXT_DUE_DATE_CONFLICT = "TEXT_DUE_DATE_CONFLICT";
        private const string TEXT_USER_NOT_FOUND = "TEXT_USER_NOT_FOUND";
        private const string TEXT_NO_PRIMARY_OWNER = "TEXT_NO_PRIMARY_OWNER";
        private const string TEXT_NOT_PRIMARY = "TEXT_NOT_PRIMARY";
        private const string TEXT_REQUIRED_VALUE_MISSING = "TEXT_REQUIRED_VALUE_MISSING";
        private const string TEXT_INVALID_STANDARD = "TEXT_INVALID_STANDARD";
        private const string TEXT_INVALID_RESPONSE_TYPE = "TEXT_INVALID_RESPONSE_TYPE";
        private const string TEXT_INVALID_OCCURRENCE_TYPE = "TEXT_INVALID_OCCURRENCE_TYPE";
        private const string TEXT_INVALID_EFFECT_TYPE = "TEXT_INVALID_EFFECT_TYPE";
        private const string TEXT_INVALID_RISK_LEVEL = "TEXT_INVALID_RISK_LEVEL";
        private const string TEXT_INVALID_RESIDUAL_RISK_LEVEL = "TEXT_INVALID_RESIDUAL_RISK_LEVEL";
        private const string TEXT_INVALID_AUTOMATION_TYPE = "TEXT_INVALID_AUTOMATION_TYPE";
        private const string TEXT_INVALID_PREVENTION_TYPE = "TEXT_INVALID_PREVENTION_TYPE";
        private const string TEXT_NAME_TOO_LONG = "TEXT_NAME_TOO_LONG";
        private const string TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED = "TEXT_ONLY_ONE_RELATIONSHIP_ALLOWED";
        private const string TEXT_INVALID_DATA_TYPE = "TEXT_INVALID_DATA_TYPE";
        private const string TEXT_IMPORT_ERRORS = "TEXT_IMPORT_ERRORS";

        // The tab names of the import workbook (the switch in RowReader.ReadRow needs them as constants): the TEXT_NEW_* and shared
        // TEXT_* texts that ResolveObjectType matches, so a component activity is a process tab.
        private const string CASE_NEW_COMPONENTS = "New Components";
        private const string CASE_COMPONENT = "Component";
        private const string CASE_NEW_COMPONENT_ACTIVITIES = "New Processes";
        private const string CASE_COMPONENT_ACTIVITY = "Process";
        private const string CASE_NEW_OBJECTIVES = "New Objectives";
        private const string CASE_OBJECTIVE = "Objective";
        private const string CASE_NEW_REQUIREMENTS = "New Requirements";
        private const string CASE_REQUIREMENT = "Requirement";
        private const string CASE_NEW_RISKS = "New Risks";
        private const string CASE_RISK = "Risk";
        private const string CASE_NEW_RESPONSES = "New Responses";
        private const string CASE_RESPONSE = "Response";
        private const string CASE_NEW_TESTS = "New Tests";
        private const string CASE_TEST = "Test";

        // The range of the SQL datetime column.
        private const string DATE_SQL_MIN = "1753-01-01";
        private const string DATE_SQL_MAX = "9999-12-31";

        // The blobs BlobService.AddImportTemplate / AddImportInstructions write.
        private const string IMPORT_TEMPLATE = "ImportTemplate";
        private const string IMPORT_INSTRUCTIONS = "ImportInstructions";
        /// <summary>
        /// Paired with IMPORT_TEMPLATE or IMPORT_INSTRUCTIONS in GetFile to name the template and
        /// instructions workbooks.
        /// </summary>
        private const string EXTENSION_XLSX = ".xlsx";

        #endregion

        #region Dependency Injection

        /// <summary>
        /// Only stores the dependencies. All import state lives in the field initialisers and is
        /// filled by UploadFile.
        /// </summary>
        public ImportFileService(IImportFileRepository repository
            , IBlobService blobService
            , IValidationService validationService
            , IEvaluationPeriodService evaluationPeriodService
            , IApplicationSettingService applicationSettingService
            , IApplicationPermissionService applicationPermissionService
            , IDefaultService defaultService
            , IExportService exportService
            , IComponentService componentService
            , IProcessService processService
            , IObjectiveService objectiveService
            , IRequirementService requirementService
            , IRiskService riskService
            , IResponseService responseService
            , ITestService testService
            , IMapper mapper
            , IStringLocalizer<ImportFileService> localizer
            , IStringLocalizer<SharedTranslations> sharedLocalizer)
        {
            this._repository = repository;
            this._blobService = blobService;
            this._validationService = validationService;
            this._evaluationPeriodService = evaluationPeriodService;
            this._applicationSettingService = applicationSettingService;
            this._applicationPermissionService = applicationPermissionService;
            this._defaultService = defaultService;
            this._exportService = exportService;
            this._componentService = componentService;
            this._processService = processService;
            this._objectiveService = objectiveService;
            this._requirementService = requirementService;
            this._riskService = riskService;
            this._responseService = responseService;
            this._testService = testService;
            this._mapper = mapper;
            this._localizer = localizer;
            this._sharedLocalizer = sharedLocalizer;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Imports the uploaded workbook into the evaluation period: every row of a known tab is read and validated
        /// (RowReader.ReadRow), the rows without anomalies are created through the item services, the file is kept and the
        /// anomalies are logged against its name.
        /// </summary>
        public async Task<ImportFile> UploadFile(Guid evaluationPeriodID, IFormFile uploadedFile, string fileDescription = null)
        {
            // FormFileToBase64Raw copies the upload into memory and throws UpdateConflictException
            // for a zero-byte file, and the Base64 text is decoded straight back to bytes for
            // WorkbookReader. Because this runs first, an empty upload fails before any service is
            // called or any item is created.
            DataSet workbook = WorkbookReader.ReadWorkbook(Convert.FromBase64String(FormFileToBase64Raw(uploadedFile)));

            // These loads must finish before the first tab is read, because the row readers reach
            // this instance through the closure, and both the name checks and item creation look
            // up _existingItems by type key.
            _evaluationPeriod = await _evaluationPeriodService.GetEvaluationPeriod(evaluationPeriodID);
            _existingItems = await _validationService.GetAllPreExistingItemsByEvaluationPeriod(evaluationPeriodID);
            _foundStandards = (await _defaultService.GetAllStandards()).ToList();
            _foundRiskLevels = (await _defaultService.GetAllRiskLevels()).ToList();
            _foundPossibilityOfOccurrences = (await _defaultService.GetAllPossibilityOfOccurrences()).ToList();
            _foundSignificanceOfEffects = (await _defaultService.GetAllSignificanceOfEffects()).ToList();
            // One closure is shared by every tab's reader. It carries this service, so readers
            // write into the same anomaly log and item state, and it carries the complex-risk
            // setting, which is read once per upload.
            ImportClosure importClosure = new ImportClosure { importFileService = this, hasComplexRisks = await _applicationSettingService.HasComplexRisks() };

            // Tables are visited in workbook order. Nothing is created during this loop, so a
            // relationship may name an item that appears on a later tab, and all rows are read
            // before any create call.
            foreach (DataTable sheet in workbook.Tables)
            {
                // Tabs of no known item type (instructions, lists) are not read.
                if (ResolveObjectType(sheet).IsNull())
                    continue;

                // A fresh reader per tab. Its column list is taken from the DataTable's column
                // names in sheet order, and each row dictionary below is built from that list.
                RowReader rowReader = new RowReader
                {
                    sheetClosure = new SheetClosure { sheet = sheet, importClosure = importClosure },
                    columns = sheet.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToList()
                };

                foreach (DataRow dataRow in sheet.Rows)
                {
                    // A row is imported only when reading it logged no anomaly.
                    int anomalyCount = _importValidationAnomalyLog.Count;
                    // The row is passed as column name to raw cell value; an empty cell arrives as
                    // DBNull.Value from the DataRow indexer. If ReadRow returns null without
                    // logging, AddImportItem matches no case and the row is silently skipped.
                    object importItem = rowReader.ReadRow(rowReader.columns.ToDictionary(column => column, column => dataRow[column]));
                    if (_importValidationAnomalyLog.Count == anomalyCount)
                        AddImportItem(importItem);
                }
            }

            // Name checking runs only after every tab has been read, so it can see all accepted
            // rows. Its anomalies do not stop creation: CreateImportItems runs whatever the log
            // holds, and it drops only rows whose required parent cannot be resolved.
            ValidateAllItemNames();
            await CreateImportItems(evaluationPeriodID);

            // The file is stored after creation whether or not anomalies were logged. The errors
            // are then written under the Name the repository returns, so they stay linked to the
            // stored file.
            ImportFile importFile = await _repository.UploadFile(evaluationPeriodID, uploadedFile, fileDescription);
            if (_importValidationAnomalyLog.Count.IsZero() == false)
                await _repository.LogImportFileErrors(_importValidationAnomalyLog, importFile.Name);

            return importFile;
        }

        /// <summary>
        /// An uploaded import by its id, or the import template / instructions (id not used).
        /// </summary>
        public async Task<ImportFile> GetFile(GetFileType fileType, Guid? id = null)
        {
            // For an imported file a missing id becomes Guid.Empty through GetValueOrDefault. For
            // the template and instructions workbooks no record is read; a record is built from
            // the name constants, the .xlsx extension and the spreadsheet MIME type.
            ImportFile importFile;
            if (fileType == GetFileType.Imported)
                importFile = await _repository.GetFile(id.GetValueOrDefault());
            else
                importFile = new ImportFile { Name = fileType == GetFileType.Template ? IMPORT_TEMPLATE : IMPORT_INSTRUCTIONS, Extension = EXTENSION_XLSX, FileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" };

            // The content is fetched in both branches. The fileType is passed on so the blob
            // service can tell an uploaded import from a template or instructions blob.
            importFile.Data = await _blobService.DownloadBlobImportFileAsync(importFile, fileType);
            return importFile;
        }

        /// <summary>
        /// Passes paging, the search text and the ordering straight to the repository; nothing is
        /// filtered or sorted here.
        /// </summary>
        public async Task<ReadAllImportFiles> GetAllFiles(Guid evaluationPeriodID, int page, int pageSize, string searchParameters, ImportFileOrderBy orderBy, bool isDescending)
        {
            return await _repository.GetAllFiles(evaluationPeriodID, page, pageSize, searchParameters, orderBy, isDescending);
        }

        /// <summary>
        /// The record is read first because the blob delete needs it. The blob is removed before
        /// the record, and both steps use the record read here.
        /// </summary>
        public async Task DeleteFile(Guid id)
        {
            ImportFile existingImportFile = await _repository.GetFile(id);
            await _blobService.DeleteImportFileFromBlobAsync(existingImportFile);
            await _repository.DeleteFile(id);
        }

        /// <summary>
        /// Writes the given messages to the error log under fileName; UploadFile writes its own
        /// anomalies through the repository directly.
        /// </summary>
        public async Task LogImportFileErrors(IEnumerable<string> errorLog, string fileName)
        {
            await _repository.LogImportFileErrors(errorLog, fileName);
        }

        /// <summary>
        /// All logged import errors as one workbook.
        /// </summary>
        public async Task<ExternalFile> GetAllImportFileErrors()
        {
            // No evaluation period or file is passed, so every stored error the repository returns
            // goes into one export, titled with the localized TEXT_IMPORT_ERRORS text.
            IEnumerable<ImportError> importErrors = await _repository.GetAllImportFileErrors();
            return _exportService.BuildExportFile(importErrors, _localizer[TEXT_IMPORT_ERRORS]);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Validates that every referenced item name exists in the import or among the existing items
        /// </summary>
        private void ValidateAllItemNames()
        {
            // Each list starts from the raw texts collected in _importItemNames for that type. A
            // cell may hold several names separated by ";", and ParseItemNames splits them and
            // removes duplicates; a type with no collected texts gives an empty list.
            List<string> importComponentNames = _importItemNames.ContainsKey(FullTypeName_ImportComponent) ? ParseItemNames(_importItemNames[FullTypeName_ImportComponent]) : new List<string>();
            List<string> importObjectiveNames = _importItemNames.ContainsKey(FullTypeName_ImportObjective) ? ParseItemNames(_importItemNames[FullTypeName_ImportObjective]) : new List<string>();
            List<string> importProcessNames = _importItemNames.ContainsKey(FullTypeName_ImportProcess) ? ParseItemNames(_importItemNames[FullTypeName_ImportProcess]) : new List<string>();
            List<string> importRequirementNames = _importItemNames.ContainsKey(FullTypeName_ImportRequirement) ? ParseItemNames(_importItemNames[FullTypeName_ImportRequirement]) : new List<string>();
            List<string> importResponseNames = _importItemNames.ContainsKey(FullTypeName_ImportResponse) ? ParseItemNames(_importItemNames[FullTypeName_ImportResponse]) : new List<string>();
            List<string> importRiskNames = _importItemNames.ContainsKey(FullTypeName_ImportRisk) ? ParseItemNames(_importItemNames[FullTypeName_ImportRisk]) : new List<string>();
            List<string> importTestNames = _importItemNames.ContainsKey(FullTypeName_ImportTest) ? ParseItemNames(_importItemNames[FullTypeName_ImportTest]) : new List<string>();

            // Names of rows that passed reading and were added to the per-type lists, which are
            // the items this upload will try to create.
            List<string> actualImportComponentNames = _importComponents.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportObjectiveNames = _importObjectives.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportProcessNames = _importProcesses.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportRequirementNames = _importRequirements.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportResponseNames = _importResponses.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportRiskNames = _importRisks.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportTestNames = _importTests.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();

            // Names of items already stored in the period. A type missing from _existingItems is
            // treated here as having none rather than throwing.
            List<string> existingComponentNames = _existingItems.ContainsKey(FullTypeName_ImportComponent) ? _existingItems[FullTypeName_ImportComponent].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingObjectiveNames = _existingItems.ContainsKey(FullTypeName_ImportObjective) ? _existingItems[FullTypeName_ImportObjective].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingProcessNames = _existingItems.ContainsKey(FullTypeName_ImportProcess) ? _existingItems[FullTypeName_ImportProcess].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingRequirementNames = _existingItems.ContainsKey(FullTypeName_ImportRequirement) ? _existingItems[FullTypeName_ImportRequirement].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingResponseNames = _existingItems.ContainsKey(FullTypeName_ImportResponse) ? _existingItems[FullTypeName_ImportResponse].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingRiskNames = _existingItems.ContainsKey(FullTypeName_ImportRisk) ? _existingItems[FullTypeName_ImportRisk].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingTestNames = _existingItems.ContainsKey(FullTypeName_ImportTest) ? _existingItems[FullTypeName_ImportTest].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();

            // A type is checked only when at least one row of that type was accepted, so
            // references to a type with no accepted rows are not checked here. Matching uses
            // string.Equals, which is ordinal, case-sensitive and does not trim. For example, a
            // reference "Comp A" is logged if the accepted and existing names hold only "comp a".
            // Each of the blocks below follows the same rule for its own type.
            if (actualImportComponentNames.Count.IsZero() == false)
            {
                importComponentNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ForEach(importComponentName =>
                {
                    if (actualImportComponentNames.All(name => !name.Equals(importComponentName)) &&
                        existingComponentNames.All(name => !name.Equals(importComponentName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_COMPONENT], importComponentName]);
                    }
                });
            }

            if (actualImportObjectiveNames.Count.IsZero() == false)
            {
                importObjectiveNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ForEach(importObjectiveName =>
                {
                    if (actualImportObjectiveNames.All(name => !name.Equals(importObjectiveName)) &&
                        existingObjectiveNames.All(name => !name.Equals(importObjectiveName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_OBJECTIVE], importObjectiveName]);
                    }
                });
            }

            if (actualImportProcessNames.Count.IsZero() == false)
            {
                importProcessNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ForEach(importProcessName =>
                {
                    if (actualImportProcessNames.All(name => !name.Equals(importProcessName)) &&
                        existingProcessNames.All(name => !name.Equals(importProcessName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_PROCESS], importProcessName]);
                    }
                });
            }

            if (actualImportRequirementNames.Count.IsZero() == false)
            {
                importRequirementNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ToList().ForEach(importRequirementName =>
                {
                    if (actualImportRequirementNames.All(name => !name.Equals(importRequirementName)) &&
                        existingRequirementNames.All(name => !name.Equals(importRequirementName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_REQUIREMENT], importRequirementName]);
                    }
                });
            }

            if (actualImportResponseNames.Count.IsZero() == false)
            {
                importResponseNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ForEach(importResponseName =>
                {
                    if (actualImportResponseNames.All(name => !name.Equals(importResponseName)) &&
                        existingResponseNames.All(name => !name.Equals(importResponseName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_RESPONSE], importResponseName]);
                    }
                });
            }

            if (actualImportRiskNames.Count.IsZero() == false)
            {
                importRiskNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ForEach(importRiskName =>
                {
                    if (actualImportRiskNames.All(name => !name.Equals(importRiskName)) &&
                        existingRiskNames.All(name => !name.Equals(importRiskName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_RISK], importRiskName]);
                    }
                });
            }

            if (actualImportTestNames.Count.IsZero() == false)
            {
                importTestNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ForEach(importTestName =>
                {
                    if (actualImportTestNames.All(name => !name.Equals(importTestName)) &&
                        existingTestNames.All(name => !name.Equals(importTestName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_TEST], importTestName]);
                    }
                });
            }
        }

        /// <summary>
        /// Validates that the item names in a relationship column exist in the import or among the existing items
        /// </summary>
        private void ValidateNameRelationship(Dictionary<string, object> row, string columnName, string key, DataTable sheet, int rowIndex)
        {
            // Each name from the ";"-separated cell passes if its trimmed form equals a whole
            // entry in _importItemNames for the key, or equals the trimmed name of an existing
            // item. Otherwise one message is logged per failing name, reporting rowIndex + 1. For
            // example, a cell "X;Y" on row index 2 with neither name known logs the same row-3
            // message twice.
            List<string> importedItems = row[columnName].ParseSeparatedValuesToList(";");
            foreach (string itemName in importedItems)
            {
                if (_importItemNames.ContainsKey(key) && _importItemNames[key].Contains(itemName.Trim()))
                {
                    //pass: item exists as a ItemName
                    continue;
                }
                else
                {
                    if (_existingItems[key].Any(existingItem => existingItem.Name.Trim().Equals(itemName.Trim())))
                    {
                        continue;
                    }
                    else
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING, sheet.TableName, columnName, rowIndex + 1]);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Parses item names from the ImportItemNames dictionary
        /// </summary>
        private static List<string> ParseItemNames(List<string> importItemNames)
        {
            // Blank entries are removed before splitting, so whitespace-only cells add no names.
            // The split names from all cells are then merged. For example, ["A;B", "B", " "] gives
            // A and B once each, and a name repeated across rows is checked only once.
            List<string> parsedImportItems = new List<string>();

            importItemNames = importItemNames.Where(name => name.IsNullOrWhiteSpace() == false).ToList();

            importItemNames.ForEach(itemNameValues =>
            {
                itemNameValues.ParseSeparatedValuesToList(";")
                .ForEach(parsedImportItems.Add);
            });

            return parsedImportItems.Distinct().ToList();
        }

        /// <summary>
        /// Converts a form file to base 64 raw values
        /// </summary>
        /// <param name="file">the excel file to convert</param>
        /// <returns>A string containing raw base 64.</returns>
        private string FormFileToBase64Raw(IFormFile file)
        {
            // The whole upload is buffered in memory before anything is parsed. A zero-length file
            // is rejected here with a localized UpdateConflictException, before any Base64
            // conversion.
            using (var memoryStream = new MemoryStream())
            {
                file.CopyTo(memoryStream);
                var fileBytes = memoryStream.ToArray();

                if (fileBytes.Length.IsZero())
                    throw new UpdateConflictException(_localizer[TEXT_ZERO_BYTES_READ]);

                string base64Raw = Convert.ToBase64String(fileBytes);

                if (base64Raw.IsNullOrDefault())
                    throw new UpdateConflictException(_localizer[TEXT_NO_EXCEL_RAW_DATA]);

                return base64Raw;
            }
        }

        /// <summary>
        /// Resolves the object type to be used casting from DataTable
        /// </summary>
        /// <param name="sheet">The DataTable worksheet</param>
        /// <returns>Object</returns>
        private object ResolveObjectType(DataTable sheet)
        {
            // The tab name is compared exactly with the localized "new" text and with the shared
            // type text of each item type. The checks are independent, so if two texts are equal
            // the later type wins. UploadFile uses the returned empty instance only to test for
            // null, which skips tabs whose names match no type.
            object objectToImport = null;

            if (sheet.TableName.Equals(_localizer[TEXT_NEW_COMPONENTS]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_COMPONENT]))
                objectToImport = new ImportComponent();

            if (sheet.TableName.Equals(_localizer[TEXT_NEW_OBJECTIVES]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_OBJECTIVE]))
                objectToImport = new ImportObjective();

            if (sheet.TableName.Equals(_localizer[TEXT_NEW_PROCESSES]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_PROCESS]))
                objectToImport = new ImportProcess();

            if (sheet.TableName.Equals(_localizer[TEXT_NEW_REQUIREMENTS]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_REQUIREMENT]))
                objectToImport = new ImportRequirement();

            if (sheet.TableName.Equals(_localizer[TEXT_NEW_RISKS]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_RISK]))
                objectToImport = new ImportRisk();

            if (sheet.TableName.Equals(_localizer[TEXT_NEW_RESPONSES]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_RESPONSE]))
                objectToImport = new ImportResponse();

            if (sheet.TableName.Equals(_localizer[TEXT_NEW_TESTS]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_TEST]))
                objectToImport = new ImportTest();

            return objectToImport;
        }

        #endregion

        #region Import Methods

        /// <summary>
        /// Logs a required property (DataAnnotations [Required]) left without a value; an empty list counts as no value.
        /// </summary>
        private void ValidateCellData(object importItem, PropertyInfo property, DataTable sheet, string columnName, int rowIndex)
        {
            // Only properties marked with the DataAnnotations RequiredAttribute are checked, and
            // the value is read from the item after the cell has been assigned to it.
            if (!property.IsDefined(typeof(RequiredAttribute)))
                return;

            object value = property.GetValue(importItem);
            // A string is excluded from the collection test because it is itself IEnumerable of
            // characters. Without that exclusion a text value would be judged by its characters
            // rather than by the blank check. The row is reported as rowIndex + 1.
            if (value.IsNullOrWhiteSpace() || (value is System.Collections.IEnumerable items && !(value is string) && !items.Cast<object>().Any()))
                _importValidationAnomalyLog.Add(_localizer[TEXT_REQUIRED_VALUE_MISSING, sheet.TableName, columnName, rowIndex + 1]);
        }

        /// <summary>
        /// The application users with exactly this email address (owners, testers and reviewers must be users of the application).
        /// </summary>
        private List<User> ValidateUserInFile(string email)
        {
            // The search waits synchronously on the asynchronous call through .Result. The matches
            // are then narrowed to exact email equality, ignoring case and surrounding spaces, so
            // an empty list means no application user has that address.
            return _applicationPermissionService.AppUserSearch(email.Trim()).Result
                .Where(user => string.Equals(user.Email?.Trim(), email.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        private void AddImportItem(object importItem)
        {
            // The item is routed to its list by runtime type. A null or unrecognised object
            // matches no case and is dropped without an anomaly.
            switch (importItem)
            {
                case ImportComponent importComponent: _importComponents.Add(importComponent); break;
                case ImportObjective importObjective: _importObjectives.Add(importObjective); break;
                case ImportProcess importProcess: _importProcesses.Add(importProcess); break;
                case ImportRequirement importRequirement: _importRequirements.Add(importRequirement); break;
                case ImportRisk importRisk: _importRisks.Add(importRisk); break;
                case ImportResponse importResponse: _importResponses.Add(importResponse); break;
                case ImportTest importTest: _importTests.Add(importTest); break;
            }
        }

        /// <summary>
        /// Creates the imported items top down through the item services' batch creates, so every parent exists (and
        /// is found by name among the existing items) before its children are created.
        /// </summary>
        private async Task CreateImportItems(Guid evaluationPeriodID)
        {
            // Components are created first because every other type needs a parent ID. Then come
            // processes, objectives and requirements (each needs a component), risks (need a
            // process and may link objectives), responses (link risks and requirements) and tests
            // (optional response). Numbers are handed out in list order from the next free number:
            // if it is 5, three components get 5, 6 and 7.
            int componentNumber = await _componentService.GetNextAvailableComponentNumber(evaluationPeriodID);
            await CreateItems(_importComponents, FullTypeName_ImportComponent, (ImportComponent importItem, NewComponent newItem) =>
            {
                newItem.EvaluationPeriodID = evaluationPeriodID;
                newItem.Number = componentNumber++;
                return true;
            }, async newItems => (await _componentService.BatchCreateComponents(newItems)).Select(item => new ExistingItem { ItemID = item.ID, Name = item.Name }));

            // A process whose component name is not found gets Guid.Empty from GetValueOrDefault,
            // so the callback returns false and the row is not created. FindItemID has already
            // logged the missing name, and the log is written later in UploadFile.
            await CreateItems(_importProcesses, FullTypeName_ImportProcess, (ImportProcess importItem, NewProcess newItem) =>
            {
                newItem.EvaluationPeriodID = evaluationPeriodID;
                newItem.ComponentID = FindItemID(FullTypeName_ImportComponent, importItem.ComponentName, TEXT_COMPONENT).GetValueOrDefault();
                return newItem.ComponentID != Guid.Empty;
            }, async newItems => (await _processService.BatchCreateProcesses(newItems)).Select(item => new ExistingItem { ItemID = item.ID, Name = item.Name }));

            await CreateItems(_importObjectives, FullTypeName_ImportObjective, (ImportObjective importItem, NewObjective newItem) =>
            {
                newItem.EvaluationPeriodID = evaluationPeriodID;
                newItem.ComponentID = FindItemID(FullTypeName_ImportComponent, importItem.ComponentName, TEXT_COMPONENT).GetValueOrDefault();
                return newItem.ComponentID != Guid.Empty;
            }, async newItems => (await _objectiveService.BatchCreateObjectives(newItems)).Select(item => new ExistingItem { ItemID = item.ID, Name = item.Name }));

            await CreateItems(_importRequirements, FullTypeName_ImportRequirement, (ImportRequirement importItem, NewRequirement newItem) =>
            {
                newItem.EvaluationPeriodID = evaluationPeriodID;
                newItem.ComponentID = FindItemID(FullTypeName_ImportComponent, importItem.ComponentName, TEXT_COMPONENT).GetValueOrDefault();
                return newItem.ComponentID != Guid.Empty;
            }, async newItems => (await _requirementService.BatchCreateRequirements(newItems)).Select(item => new ExistingItem { ItemID = item.ID, Name = item.Name }));

            await CreateItems(_importRisks, FullTypeName_ImportRisk, (ImportRisk importItem, NewRisk newItem) =>
            {
                newItem.EvaluationPeriodID = evaluationPeriodID;
                newItem.ProcessID = FindItemID(FullTypeName_ImportProcess, importItem.ComponentActivityName, TEXT_PROCESS).GetValueOrDefault();
                // Only the process is required for a risk. Objective names that match nothing are
                // simply left out of RelatedObjectives, because FindRelatedItems logs nothing.
                newItem.RelatedObjectives = FindRelatedItems(FullTypeName_ImportObjective, importItem.ObjectiveName);
                return newItem.ProcessID != Guid.Empty;
            }, async newItems => (await _riskService.BatchCreateRisks(newItems)).Select(item => new ExistingItem { ItemID = item.ID, Name = item.Name }));

            // Responses are always kept. Their risk and requirement links may come back empty when
            // none of the named items exist.
            await CreateItems(_importResponses, FullTypeName_ImportResponse, (ImportResponse importItem, NewResponse newItem) =>
            {
                newItem.EvaluationPeriodID = evaluationPeriodID;
                newItem.RelatedRisks = FindRelatedItems(FullTypeName_ImportRisk, importItem.RiskName);
                newItem.RelatedRequirements = FindRelatedItems(FullTypeName_ImportRequirement, importItem.RequirementName);
                return true;
            }, async newItems => (await _responseService.BatchCreateResponses(newItems)).Select(item => new ExistingItem { ItemID = item.ID, Name = item.Name }));

            await CreateItems(_importTests, FullTypeName_ImportTest, (ImportTest importItem, NewTest newItem) =>
            {
                newItem.EvaluationPeriodID = evaluationPeriodID;
                // The response link is optional. A blank name gives a null ResponseID and the test
                // is kept, while a given name that is not found makes the callback return false
                // and the test is dropped.
                newItem.ResponseID = importItem.ResponseName.IsNullOrWhiteSpace() ? null : FindItemID(FullTypeName_ImportResponse, importItem.ResponseName, TEXT_RESPONSE);
                return importItem.ResponseName.IsNullOrWhiteSpace() || newItem.ResponseID.HasValue;
            }, async newItems => (await _testService.BatchCreateTests(newItems)).Select(item => new ExistingItem { ItemID = item.ID, Name = item.Name }));
        }

        /// <summary>
        /// Maps the import rows to New* items, keeps those whose parents were resolved and creates them; the created
        /// items join the existing ones so the children created next find them by name.
        /// </summary>
        private async Task CreateItems<TImport, TNew>(List<TImport> importItems, string key, Func<TImport, TNew, bool> resolveParents, Func<List<TNew>, Task<IEnumerable<ExistingItem>>> batchCreate)
        {
            // Each row is first mapped with AutoMapper, and the callback then overwrites the
            // period and parent IDs on the mapped item and decides whether to keep it. The
            // callback runs once per row in order, so side effects such as the component counter
            // follow list order.
            List<TNew> newItems = new List<TNew>();
            foreach (TImport importItem in importItems)
            {
                TNew newItem = _mapper.Map<TNew>(importItem);
                if (resolveParents(importItem, newItem))
                    newItems.Add(newItem);
            }

            // When no row of this type survived, the service is not called and nothing is added to
            // _existingItems.
            if (newItems.Count.IsZero())
                return;

            // The created items' IDs and names are appended under the type key. This is what lets
            // FindItemID and FindRelatedItems resolve parents created earlier in the same upload.
            _existingItems[key].AddRange(await batchCreate(newItems));
        }

        /// <summary>
        /// The id of the existing (or already created) item of this name; a name that is not found is logged once.
        /// </summary>
        private Guid? FindItemID(string key, string name, string typeText)
        {
            // Both sides are trimmed and compared ordinally, and a null name is treated as empty.
            // With duplicate names the first entry wins, and pre-existing items come before ones
            // created in this upload.
            ExistingItem existingItem = _existingItems[key].FirstOrDefault(item => item.Name.Trim().Equals((name ?? string.Empty).Trim()));
            if (existingItem.IsNull())
            {
                string anomaly = _localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[typeText], name];
                // The message is compared as full text, so a missing parent named by ten rows is
                // logged once rather than ten times.
                if (!_importValidationAnomalyLog.Contains(anomaly))
                    _importValidationAnomalyLog.Add(anomaly);
            }

            return existingItem?.ItemID;
        }

        private List<NewRelatedItem> FindRelatedItems(string key, string names)
        {
            // Names are split on ";" and compared with trimmed existing names. A name that matches
            // nothing is dropped without logging, and a name listed twice yields two related
            // entries because no de-duplication is done.
            return (names ?? string.Empty).ParseSeparatedValuesToList(";")
                .Select(name => _existingItems[key].FirstOrDefault(item => item.Name.Trim().Equals(name)))
                .Where(item => item.IsNotNull())
                .Select(item => new NewRelatedItem { ItemID = item.ItemID })
                .ToList();
        }

        #endregion

        #region Row Reader Closures

        // RowReader (ImportFileService.RowReader.cs) reads one row; these hold what it reads per import, per tab and per row.
        private sealed class ImportClosure
        {
            /// <summary>
            /// Created once per upload and shared by every tab's reader: the service instance whose
            /// fields the reader uses, plus the complex-risk setting read in UploadFile.
            /// </summary>
            internal ImportFileService importFileService;
            internal bool hasComplexRisks;
        }

        private sealed class SheetClosure
        {
            /// <summary>
            /// Created once per tab, linking that tab's DataTable to the upload-wide closure so row
            /// messages can name the tab.
            /// </summary>
            internal ImportClosure importClosure;
            internal DataTable sheet;
        }

        private sealed partial class RowReader
        {
            /// <summary>
            /// The reader's per-tab state: the tab closure and the column names in sheet order,
            /// which UploadFile uses to build each row's dictionary.
            /// </summary>
            internal SheetClosure sheetClosure;
            internal List<string> columns;
            internal int rowIndex;
        }

        #endregion
    }
}
