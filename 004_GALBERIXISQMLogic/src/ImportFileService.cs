namespace GALBERIX.ISQM.Logic
{
    using GALBERIX.ISQM.Core;
    using GALBERIX.ISQM.Core.Exceptions;
    using GALBERIX.ISQM.Core.Extensions;
    using GALBERIX.ISQM.Core.Resources;
    using GALBERIX.ISQM.Core.Settings;
    using GALBERIX.ISQM.Core.Settings.IOptions;
    using GALBERIX.ISQM.Data;
    using GALBERIX.ISQM.Data.DataBrokers.Abstract;
    using GALBERIX.ISQM.Domain.Import;
    using GALBERIX.ISQM.Domain.Models.DataModels;
    using GALBERIX.ISQM.Logic.Helpers;
    using GALBERIX.ISQM.Logic.Helpers.Import;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Localization;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Dynamic;
    using System.IO;
    using System.Security.Claims;
    using GALBERIX.ISQM.Data.DataBrokers.Concrete;
    using Microsoft.Extensions.Configuration;

    /// <summary>
    /// ImportFileService
    /// </summary>
    public partial class ImportFileService : IImportFileService
    {
        #region Private Methods

        /// <summary>
        /// Validates that every referenced item name exists in the import or among the existing items
        /// </summary>
        private void ValidateAllItemNames()
        {
            // Each referenced-name list comes from relationship cells whose values may hold
            // several names separated by ";", so they are split and deduplicated first. A type
            // with no entry in _importItemNames gets an empty list and produces no anomalies.
            List<string> importComponentNames = _importItemNames.ContainsKey(FullTypeName_ImportComponent) ? ParseItemNames(_importItemNames[FullTypeName_ImportComponent]) : new List<string>();
            List<string> importObjectiveNames = _importItemNames.ContainsKey(FullTypeName_ImportObjective) ? ParseItemNames(_importItemNames[FullTypeName_ImportObjective]) : new List<string>();
            List<string> importProcessNames = _importItemNames.ContainsKey(FullTypeName_ImportProcess) ? ParseItemNames(_importItemNames[FullTypeName_ImportProcess]) : new List<string>();
            List<string> importRequirementNames = _importItemNames.ContainsKey(FullTypeName_ImportRequirement) ? ParseItemNames(_importItemNames[FullTypeName_ImportRequirement]) : new List<string>();
            List<string> importResponseNames = _importItemNames.ContainsKey(FullTypeName_ImportResponse) ? ParseItemNames(_importItemNames[FullTypeName_ImportResponse]) : new List<string>();
            List<string> importRiskNames = _importItemNames.ContainsKey(FullTypeName_ImportRisk) ? ParseItemNames(_importItemNames[FullTypeName_ImportRisk]) : new List<string>();
            List<string> importTestNames = _importItemNames.ContainsKey(FullTypeName_ImportTest) ? ParseItemNames(_importItemNames[FullTypeName_ImportTest]) : new List<string>();

            // These are the names of items actually defined by rows of this import. Null rows are
            // skipped so that reading Name cannot throw.
            List<string> actualImportComponentNames = _importComponents.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportObjectiveNames = _importObjectives.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportProcessNames = _importProcesses.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportRequirementNames = _importRequirements.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportResponseNames = _importResponses.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportRiskNames = _importRisks.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();
            List<string> actualImportTestNames = _importTests.Where(item => item.IsNull() == false).Select(x => x.Name).ToList();

            // These are names already stored for each type. A missing key means there are no
            // existing items of that type, so an empty list is used.
            List<string> existingComponentNames = _existingItems.ContainsKey(FullTypeName_ImportComponent) ? _existingItems[FullTypeName_ImportComponent].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingObjectiveNames = _existingItems.ContainsKey(FullTypeName_ImportObjective) ? _existingItems[FullTypeName_ImportObjective].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingProcessNames = _existingItems.ContainsKey(FullTypeName_ImportProcess) ? _existingItems[FullTypeName_ImportProcess].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingRequirementNames = _existingItems.ContainsKey(FullTypeName_ImportRequirement) ? _existingItems[FullTypeName_ImportRequirement].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingResponseNames = _existingItems.ContainsKey(FullTypeName_ImportResponse) ? _existingItems[FullTypeName_ImportResponse].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingRiskNames = _existingItems.ContainsKey(FullTypeName_ImportRisk) ? _existingItems[FullTypeName_ImportRisk].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();
            List<string> existingTestNames = _existingItems.ContainsKey(FullTypeName_ImportTest) ? _existingItems[FullTypeName_ImportTest].Where(item => item.IsNull() == false).Select(x => x.Name).ToList() : new List<string>();

            // References are checked only when the import itself defines at least one item of this
            // type. If no component rows were imported, component references are not validated
            // here at all, even ones missing from the system.
            if (actualImportComponentNames.Count.IsZero() == false)
            {
                importComponentNames.Where(item => item.IsNullOrWhiteSpace() == false).ToList().ForEach(importComponentName =>
                {
                    // The match is exact and case-sensitive, with no trimming. A reference is
                    // valid if it names either an item in this import or an existing item. One
                    // anomaly is logged per missing distinct name, for example "Comp A" when only
                    // "Comp B" is imported and stored.
                    if (actualImportComponentNames.All(name => !name.Equals(importComponentName)) &&
                        existingComponentNames.All(name => !name.Equals(importComponentName)))
                    {
                        _importValidationAnomalyLog.Add(_localizer[TEXT_FAILED_RELATIONSHIP_MAPPING_OBJECT_DOES_NOT_EXIST, _sharedLocalizer[TEXT_COMPONENT], importComponentName]);
                    }
                });
            }

            // This follows the same rule as components: it runs only when objective rows were
            // imported.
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

            // This follows the same rule as components: it runs only when process rows were
            // imported.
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

            // This follows the same rule as components: it runs only when requirement rows were
            // imported.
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

            // This follows the same rule as components: it runs only when response rows were
            // imported.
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

            // This follows the same rule as components: it runs only when risk rows were imported.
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

            // This follows the same rule as components: it runs only when test rows were imported.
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
            // The cell may list several related item names separated by ";", and each one is
            // checked on its own.
            List<string> importedItems = row[columnName].ParseSeparatedValuesToList(";");
            foreach (string itemName in importedItems)
            {
                // The trimmed name must equal a stored entry of _importItemNames[key] exactly.
                // Entries are compared as stored, untrimmed.
                if (_importItemNames.ContainsKey(key) && _importItemNames[key].Contains(itemName.Trim()))
                {
                    //pass: item exists as a ItemName
                    continue;
                }
                else
                {
                    // The indexer requires key to be present in _existingItems, or it throws.
                    // Existing names are trimmed before comparison, so " Risk 1" in the store
                    // matches "Risk 1".
                    if (_existingItems[key].Any(existingItem => existingItem.Name.Trim().Equals(itemName.Trim())))
                    {
                        continue;
                    }
                    else
                    {
                        // The message names the sheet, the column and a one-based row number, so
                        // rowIndex 0 is reported as row 1. It does not name the missing item, and
                        // a cell with two missing names logs the same message twice.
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
            List<string> parsedImportItems = new List<string>();

            // Blank cells are dropped before splitting so that they add no empty names.
            importItemNames = importItemNames.Where(name => name.IsNullOrWhiteSpace() == false).ToList();

            importItemNames.ForEach(itemNameValues =>
            {
                // Each cell can hold several ";"-separated names, and they are flattened into one
                // list. For example, ["A;B", "B"] gives A, B, B before deduplication.
                itemNameValues.ParseSeparatedValuesToList(";")
                .ForEach(parsedImportItems.Add);
            });

            // Duplicates are removed so that each missing name is reported once. The comparison
            // uses default string equality, so "a" and "A" stay distinct.
            return parsedImportItems.Distinct().ToList();
        }

        /// <summary>
        /// Converts a form file to base 64 raw values
        /// </summary>
        /// <param name="file">the excel file to convert</param>
        /// <returns>A string containing raw base 64.</returns>
        private string FormFileToBase64Raw(IFormFile file)
        {
            // The whole upload is buffered in memory before encoding. Base64 output is four
            // characters for every three bytes, so a 300-byte file yields 400 characters.
            using (var memoryStream = new MemoryStream())
            {
                file.CopyTo(memoryStream);
                var fileBytes = memoryStream.ToArray();

                // An empty upload is rejected here, before any encoding, with an
                // UpdateConflictException.
                if (fileBytes.Length.IsZero())
                    throw new UpdateConflictException(_localizer[TEXT_ZERO_BYTES_READ]);

                // The result is plain Base64 with no data-URI prefix, which is what "raw" refers
                // to.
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
            object objectToImport = null;

            // A sheet is recognised by either its localized "new items" title or the shared
            // singular type name. Matching is exact and case-sensitive against the current
            // culture's strings, so a workbook labelled in another language resolves to nothing.
            if (sheet.TableName.Equals(_localizer[TEXT_NEW_COMPONENTS]) || sheet.TableName.Equals(_sharedLocalizer[TEXT_COMPONENT]))
                objectToImport = new ImportComponent();

            // The checks are independent rather than else-if. If two localized names were ever
            // equal, the later check would overwrite the earlier result.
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

            // The result is null when the sheet name matches no known type, and callers must
            // handle that.
            return objectToImport;
        }

        #endregion
    }
}
