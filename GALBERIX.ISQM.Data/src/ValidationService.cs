/*
 * Provides two checks used when saving and importing. The first is an optimistic concurrency check
 * that compares last-modified timestamps and throws a localized conflict error on a mismatch. The
 * second is a lookup that gathers the ID and name of each existing item in one evaluation period,
 * grouped under string keys spelled as the full type names of the import classes. The lookup
 * creates and disposes its own ApplicationContext on each call.
 */
using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Services;
using GALBERIX.ISQM.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Dapper;
using GALBERIX.ISQM.Domain.Import;

namespace GALBERIX.ISQM.Data
{
    public class ValidationService : IValidationService
    {
        /// <summary>
        /// Turns the conflict resource key into the message carried by the thrown exception.
        /// </summary>
        private readonly IStringLocalizer<ValidationService> _localizer;
        private readonly IConnectionStringService _connectionStringService;

        /// <summary>
        /// These plain strings are the dictionary keys, and they do not change if an import class
        /// is renamed or moved.
        /// </summary>
        private const string FullTypeName_ImportComponent = "GALBERIX.ISQM.Domain.Import.ImportComponent";
        private const string FullTypeName_ImportObjective = "GALBERIX.ISQM.Domain.Import.ImportObjective";
        private const string FullTypeName_ImportProcess = "GALBERIX.ISQM.Domain.Import.ImportProcess";
        private const string FullTypeName_ImportRequirement = "GALBERIX.ISQM.Domain.Import.ImportRequirement";
        private const string FullTypeName_ImportRisk = "GALBERIX.ISQM.Domain.Import.ImportRisk";
        private const string FullTypeName_ImportResponse = "GALBERIX.ISQM.Domain.Import.ImportResponse";
        private const string FullTypeName_ImportTest = "GALBERIX.ISQM.Domain.Import.ImportTest";

        /// <summary>
        /// This is a resource key, not message text. When no resource exists, IStringLocalizer
        /// returns the key itself as the value.
        /// </summary>
        private const string TEXT_SAVE_CONFLICT = "TEXT_SAVE_CONFLICT";
        
        public ValidationService(IStringLocalizer<ValidationService> localizer
            , IConnectionStringService connectionStringService)
        {
            _localizer = localizer;
            _connectionStringService = connectionStringService;
        }

        /// <summary>
        /// Only LastModifiedDate is compared, and any difference throws, whether the submitted
        /// value is older or newer. For example, an item loaded at time T1 and saved by someone
        /// else at T2 makes a later submission carrying T1 fail.
        /// </summary>
        public void ValidateBaseMetadata(BaseMetadata updated, BaseMetadata existing)
        {
            if (updated.LastModifiedDate != existing.LastModifiedDate)
            { throw new UpdateConflictException(_localizer[TEXT_SAVE_CONFLICT]); }
        }

        /// <summary>
        /// Runs seven queries, one per item kind. The result always holds all seven keys, and a key
        /// maps to an empty list when that kind has no items in the period.
        /// </summary>
        public async Task<Dictionary<string, List<ExistingItem>>> GetAllPreExistingItemsByEvaluationPeriod(Guid evaluationPeriodID)
        {
            // The context is disposed when the method returns, after every query has been
            // materialized.
            await using var context = new ApplicationContext(_connectionStringService);

            Dictionary<string, List<ExistingItem>> existingItemsCollection = new Dictionary<string, List<ExistingItem>>();
            List<ExistingItem> existingItems;

            // A fresh list is created before each query because the dictionary keeps a reference
            // to the list. Reusing one list would make every key share the same items.
            existingItems = new List<ExistingItem>();
            // The Where filter runs in the database; ToList then materializes the rows, and only
            // Id and Name are copied.
            context.Components.Where(obj => obj.EvaluationPeriodId == evaluationPeriodID)
                .ToList()
                .ForEach(obj =>
                    existingItems.Add(new ExistingItem{ItemID = obj.Id, Name = obj.Name}));
            
            // Dictionary.Add throws on a duplicate key, so each key constant must be distinct.
            existingItemsCollection.Add(FullTypeName_ImportComponent, existingItems);

            existingItems = new List<ExistingItem>();
            context.Objectives.Where(obj => obj.EvaluationPeriodId == evaluationPeriodID)
                .ToList()
                .ForEach(obj => { 
                    existingItems.Add(new ExistingItem{ItemID = obj.Id, Name = obj.Name}); });
            
            existingItemsCollection.Add(FullTypeName_ImportObjective, existingItems);

            existingItems = new List<ExistingItem>();
            context.Processes.Where(obj => obj.EvaluationPeriodId == evaluationPeriodID)
                .ToList()
                .ForEach(obj => { 
                    existingItems.Add(new ExistingItem{ItemID = obj.Id, Name = obj.Name}); });
            
            existingItemsCollection.Add(FullTypeName_ImportProcess, existingItems);

            existingItems = new List<ExistingItem>();
            context.Requirements.Where(obj => obj.EvaluationPeriodId == evaluationPeriodID)
                .ToList()
                .ForEach(obj => { 
                    existingItems.Add(new ExistingItem{ItemID = obj.Id, Name = obj.Name}); });
            
            existingItemsCollection.Add(FullTypeName_ImportRequirement, existingItems);

            existingItems = new List<ExistingItem>();
            context.Risks.Where(obj => obj.EvaluationPeriodId == evaluationPeriodID)
                .ToList()
                .ForEach(obj => { 
                    existingItems.Add(new ExistingItem{ItemID = obj.Id, Name = obj.Name}); });
            
            existingItemsCollection.Add(FullTypeName_ImportRisk, existingItems);

            existingItems = new List<ExistingItem>();
            context.Responses.Where(obj => obj.EvaluationPeriodId == evaluationPeriodID)
                .ToList()
                .ForEach(obj => { 
                    existingItems.Add(new ExistingItem{ItemID = obj.Id, Name = obj.Name}); });
            
            existingItemsCollection.Add(FullTypeName_ImportResponse, existingItems);

            existingItems = new List<ExistingItem>();
            context.Tests.Where(obj => obj.EvaluationPeriodId == evaluationPeriodID)
                .ToList()
                .ForEach(obj => { 
                    existingItems.Add(new ExistingItem{ItemID = obj.Id, Name = obj.Name}); });
            
            existingItemsCollection.Add(FullTypeName_ImportTest, existingItems);


            // Names are copied as stored, with no trimming or case change.
            return existingItemsCollection;
        }
    }
}
