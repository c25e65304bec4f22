/*
 * Declares the test contract: create singly or in batch, read, update, delete, restore and next
 * identifier. It also lists the testers of an evaluation period and the available status types.
 */
using GALBERIX.ISQM.Core;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Request;
using GALBERIX.ISQM.Domain.Update;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
    public interface ITestService
    {        
        /// <summary>
        /// isBase defaults to true for both CreateTest and UpdateTest. BatchCreateTests has no such
        /// flag, so batch creation cannot pass one.
        /// </summary>
        Task<Test> CreateTest(NewTest newTest, bool isBase = true);
        Task<IEnumerable<Test>> BatchCreateTests(IEnumerable<NewTest> newTests);
        Task DeleteTest(Guid id, bool softDelete = true);
        Task RestoreTest(Guid id);
        Task<Test> GetTest(Guid id);
        Task<IEnumerable<Test>> GetAllTests(Guid evaluationPeriodID);        
        Task<IEnumerable<Owner>> GetAllTesters(Guid evaluationPeriodID);        
        Task UpdateTest(UpdateTest updateTest, bool isBase = true);
        Task<string> GetNextAvailableIdentifier(Guid evaluationPeriodID);
        Task<IEnumerable<TestStatus>> GetStatusTypes();
    }        

}
