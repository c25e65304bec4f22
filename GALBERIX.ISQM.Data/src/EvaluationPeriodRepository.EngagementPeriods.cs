/*
 * Reads and writes evaluation periods and the EvaluationPeriodStandard rows that link a period to
 * standards, audit programs, methodologies and acronyms. Single-period reads and writes go through
 * an Entity Framework context from ContextFactory, with AutoMapper converting between DTOModels
 * entities and domain types. The link queries and link rebuilding use Dapper over a SqlConnection
 * built from SqlHelper.ConnectionString. The link-writing methods delete every link row of the
 * period and then insert one row per matching audit program and methodology pair, all in one
 * transaction. Export collects a period's distinct standards plus its Objective-to-Standard and
 * Objective-to-Citation relationships, and import takes such an export, rebuilds the period's
 * links from its first standard and replaces Objective relationships.
 */
using AutoMapper;
using Dapper;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Export;
using GALBERIX.ISQM.Core.Extensions;
using Microsoft.EntityFrameworkCore;
using GALBERIX.ISQM.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    public partial class EvaluationPeriodRepository : IEvaluationPeriodRepository
    {
        #region public List<EvaluationPeriod> GetEvaluationPeriods(Guid engagementID)
        /// <summary>
        /// This function returns a list of evaluation periods for an engagement
        /// </summary>
        /// <param name="engagementID"></param>
        /// <returns> List of Evaluation period </returns>
        public List<EvaluationPeriod> GetEvaluationPeriods(Guid engagementID)
        {
            // Each call creates its own context and disposes it on return, so no tracked state is
            // shared between calls.
            using (var dbContext = ContextFactory.Create())
            {
                // AsNoTracking keeps the loaded rows out of the change tracker because they are
                // only read and mapped. An engagement with no periods yields an empty list, not
                // null.
                return dbContext.EvaluationPeriods.AsNoTracking().Where(ep => ep.EngagementId == engagementID).Select(x => _mapper.Map<EvaluationPeriod>(x)).ToList();
            }
        }
        #endregion

        #region public async Task<List<EvaluationPeriodResult>> GetEvaluationPeriodsStatus(List<Guid> evaluationPeriodIDs)
        /// <summary>
        /// This function returns a list of the evaluation periods status
        /// </summary>
        /// <param name="evaluationPeriodIDs"></param>
        /// <returns> List of EvaluationPeriodResult </returns>
        public async Task<List<EvaluationPeriodResult>> GetEvaluationPeriodsStatus(List<Guid> evaluationPeriodIDs)
        {
            // The stored procedure receives all requested IDs through one parameter instead of one
            // parameter per ID.
            var GetEvaluationPeriodsStatus = "EXEC GetEvaluationPeriodsStatus @listOfEvaluationPeriodIDs";
            var parameters = new DynamicParameters();
            // The ID list is passed as the single string produced by ToJSONString, so the
            // procedure has to parse that string itself.
            parameters.Add("listOfEvaluationPeriodIDs", evaluationPeriodIDs.ToJSONString());
            using IDbConnection conn = new SqlConnection(SqlHelper.ConnectionString());
            // Dapper maps each result column onto the EvaluationPeriodResult property of the same
            // name, so the procedure's column names must match those properties.
            var result = await conn.QueryAsync<EvaluationPeriodResult>(GetEvaluationPeriodsStatus, parameters);
            return result.ToList();
        }
        #endregion

        #region public EvaluationPeriod CreateEvaluationPeriod(EvaluationPeriod evaluationPeriod)
        /// <summary>
        /// This function creates an evaluation period for an engagement
        /// </summary>
        /// <param name="evaluationPeriod"></param>
        /// <returns> EvaluationPeriod </returns>
        public EvaluationPeriod CreateEvaluationPeriod(EvaluationPeriod evaluationPeriod)
        {
            // The period is inserted through a fresh context that is disposed as soon as this
            // method returns.
            using (var dbContext = ContextFactory.Create())
            {
                // Add returns the EntityEntry that tracks the new DTO, so the same instance can be
                // read back after the save.
                var createdEvaluationPeriod = dbContext.EvaluationPeriods.Add(_mapper.Map<DTOModels.EvaluationPeriod>(evaluationPeriod));
                dbContext.SaveChanges();
                // The entry's Entity is read after SaveChanges, so values that the save writes
                // back, such as generated keys, appear in the returned domain object.
                return _mapper.Map<EvaluationPeriod>(createdEvaluationPeriod.Entity);
            }
        }
        #endregion

        #region public EvaluationPeriod GetEvaluationPeriod(Guid evaluationPeriodID)
        /// <summary>
        /// This function returns an evaluation period of an engagement
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> EvaluationPeriod </returns>
        public EvaluationPeriod GetEvaluationPeriod(Guid evaluationPeriodID)
        {
            using (var dbContext = ContextFactory.Create())
            {
                // FirstOrDefault yields null when no row has this ID, and mapping that null result
                // gives null, which the next check catches.
                var evaluationPeriod = _mapper.Map<EvaluationPeriod>(dbContext.EvaluationPeriods.AsNoTracking().FirstOrDefault(e => e.Id == evaluationPeriodID));

                // An unknown ID ends in a general Exception carrying this message instead of a
                // null return.
                if (evaluationPeriod == null)
                    throw new Exception("Invalid evaluation period id.");

                return evaluationPeriod;
            }
        }
        #endregion

        #region public EvaluationPeriod UpdateEvaluationPeriod(EvaluationPeriod inputEvaluationPeriod)
        /// <summary>
        /// This function updates an evaluation period of an engagement
        /// </summary>
        /// <param name="inputEvaluationPeriod"></param>
        /// <returns> EvaluationPeriod </returns>
        public EvaluationPeriod UpdateEvaluationPeriod(EvaluationPeriod inputEvaluationPeriod)
        {
            using (var dbContext = ContextFactory.Create())
            {
                // STEP: map the domain object to a database entity model
                var evaluationPeriod = _mapper.Map<DTOModels.EvaluationPeriod>(inputEvaluationPeriod);
                // The foreign key is copied from the navigation object, so inputEvaluationPeriod
                // must carry a non-null Engagement or this line throws a NullReferenceException.
                evaluationPeriod.EngagementId = evaluationPeriod.Engagement.Id;
                // Clearing the navigation keeps Update from walking into the Engagement and
                // marking it for a write as well, so only the period row is saved.
                evaluationPeriod.Engagement = null;

                // STEP: perform the update operation
                var updatedEvaluationPeriod = dbContext.EvaluationPeriods.Update(evaluationPeriod);

                // STEP: save the context changes
                dbContext.SaveChanges();

                // Update marks every column as modified, so any property the caller left empty is
                // written to the row as it is.
                return _mapper.Map<EvaluationPeriod>(updatedEvaluationPeriod.Entity);
            }
        }
        #endregion

        #region public async Task<List<Standard>> GetEvaluationPeriodStandards(Guid evaluationPeriodID)
        /// <summary>
        /// This function returns a list of standards for an evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> List of standards </returns>
        public async Task<List<Standard>> GetEvaluationPeriodStandards(Guid evaluationPeriodID)
        {
            var parameters = new DynamicParameters();
            // The selected column groups appear in the order Standard, AuditProgram, Methodology,
            // Acronym, which is the order of the four DTO types in the multi-map call below.
            var query = " SELECT ";
            query += "        [Standard].*, ";
            query += "        [AuditProgram].*, ";
            query += "        [Methodology].*, ";
            query += "        [Acronym].* ";
            query += " FROM [EvaluationPeriodStandard] ";
            query += "        LEFT OUTER JOIN [Standard] ON [Standard].Id = [EvaluationPeriodStandard].StandardId ";
            query += "        LEFT OUTER JOIN [AuditProgram] ON [AuditProgram].Id = [EvaluationPeriodStandard].AuditProgramId ";
            query += "        LEFT OUTER JOIN [Methodology] ON [Methodology].Id = [EvaluationPeriodStandard].MethodologyId ";
            query += "        LEFT OUTER JOIN [Acronym] ON [Acronym].Id = [EvaluationPeriodStandard].AcronymId ";
            query += "        LEFT OUTER JOIN [EvaluationPeriod] ON [EvaluationPeriod].Id = [EvaluationPeriodStandard].EvaluationPeriodId ";
            // Filtering on the joined EvaluationPeriod column drops link rows whose period does
            // not match, so the left join acts like an inner join for that table.
            query += " WHERE [EvaluationPeriod].Id = @evaluationPeriodID ";
            parameters.Add("evaluationPeriodID", evaluationPeriodID);

            using IDbConnection conn = new SqlConnection(SqlHelper.ConnectionString());
            // Dapper splits each row at every Id column by default, so each joined table must
            // begin with an Id column. Only the Standard part is mapped and the other three are
            // discarded, so a standard linked through three rows comes back three times.
            var result = await conn.QueryAsync<DTOModels.Standard, DTOModels.AuditProgram, DTOModels.Methodology, DTOModels.Acronym, Standard>(query, ((standard, auditProgram, methodology, acronym) =>
                _mapper.Map<Standard>(standard)), parameters);
            return result.ToList();
        }
        #endregion

        #region public async Task<List<AuditProgram>> GetEvaluationPeriodStandardsAuditPrograms(Guid evaluationPeriodID)
        /// <summary>
        /// This function returns a list of audit programs for an evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> List of audit programs </returns>
        public async Task<List<AuditProgram>> GetEvaluationPeriodStandardsAuditPrograms(Guid evaluationPeriodID)
        {
            var parameters = new DynamicParameters();
            // Only AuditProgram columns are returned, one per link row, so the same audit program
            // repeats when several rows point to it.
            var query = " SELECT ";
            query += "        [AuditProgram].* ";
            query += " FROM [EvaluationPeriodStandard] ";
            query += "        LEFT OUTER JOIN [Standard] ON [Standard].Id = [EvaluationPeriodStandard].StandardId ";
            query += "        LEFT OUTER JOIN [AuditProgram] ON [AuditProgram].Id = [EvaluationPeriodStandard].AuditProgramId ";
            query += "        LEFT OUTER JOIN [EvaluationPeriod] ON [EvaluationPeriod].Id = [EvaluationPeriodStandard].EvaluationPeriodId ";
            query += " WHERE [EvaluationPeriod].Id = @evaluationPeriodID ";
            parameters.Add("evaluationPeriodID", evaluationPeriodID);

            using IDbConnection conn = new SqlConnection(SqlHelper.ConnectionString());
            // The result is mapped straight to the domain AuditProgram type by column name, with
            // no AutoMapper step.
            var result = await conn.QueryAsync<AuditProgram>(query, parameters);
            return result.ToList();
        }
        #endregion

        #region public async Task<List<Methodology>> GetEvaluationPeriodStandardsMethodologies(Guid evaluationPeriodID)
        /// <summary>
        /// This function returns a list of methodologies for an evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> List of methodologies </returns>
        public async Task<List<Methodology>> GetEvaluationPeriodStandardsMethodologies(Guid evaluationPeriodID)
        {
            var parameters = new DynamicParameters();
            // One Methodology per link row, so repeats follow the number of rows that reference
            // the same methodology.
            var query = " SELECT ";
            query += "        [Methodology].* ";
            query += " FROM [EvaluationPeriodStandard] ";
            query += "        LEFT OUTER JOIN [Standard] ON [Standard].Id = [EvaluationPeriodStandard].StandardId ";
            query += "        LEFT OUTER JOIN [Methodology] ON [Methodology].Id = [EvaluationPeriodStandard].MethodologyId ";
            query += "        LEFT OUTER JOIN [EvaluationPeriod] ON [EvaluationPeriod].Id = [EvaluationPeriodStandard].EvaluationPeriodId ";
            query += " WHERE [EvaluationPeriod].Id = @evaluationPeriodID ";
            parameters.Add("evaluationPeriodID", evaluationPeriodID);

            using IDbConnection conn = new SqlConnection(SqlHelper.ConnectionString());
            // Columns map by name onto the domain Methodology type; no AutoMapper conversion is
            // involved.
            var result = await conn.QueryAsync<Methodology>(query, parameters);
            return result.ToList();
        }
        #endregion

        #region public async Task<List<Acronym>> GetEvaluationPeriodStandardsAcronyms(Guid evaluationPeriodID)
        /// <summary>
        /// This function returns a list of acronyms for an evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> List of acronyms </returns>
        public async Task<List<Acronym>> GetEvaluationPeriodStandardsAcronyms(Guid evaluationPeriodID)
        {
            var parameters = new DynamicParameters();
            // One Acronym per link row, so the same acronym appears once for each row of its
            // standard.
            var query = " SELECT ";
            query += "        [Acronym].* ";
            query += " FROM [EvaluationPeriodStandard] ";
            query += "        LEFT OUTER JOIN [Standard] ON [Standard].Id = [EvaluationPeriodStandard].StandardId ";
            query += "        LEFT OUTER JOIN [Acronym] ON [Acronym].Id = [EvaluationPeriodStandard].AcronymId ";
            query += "        LEFT OUTER JOIN [EvaluationPeriod] ON [EvaluationPeriod].Id = [EvaluationPeriodStandard].EvaluationPeriodId ";
            query += " WHERE [EvaluationPeriod].Id = @evaluationPeriodID ";
            parameters.Add("evaluationPeriodID", evaluationPeriodID);

            using IDbConnection conn = new SqlConnection(SqlHelper.ConnectionString());
            // Columns map by name onto the domain Acronym type; no AutoMapper conversion is
            // involved.
            var result = await conn.QueryAsync<Acronym>(query, parameters);
            return result.ToList();
        }
        #endregion

        #region public async Task<List<Standard>> GetEvaluationPeriodStandardsMethodologiesAndAcronyms(Guid evaluationPeriodID)
        /// <summary>
        /// This function returns a list of standards, linked audit programs, methodologies and acronyms associated to a specific engagement's evaluation period
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> List of standards </returns>
        public async Task<List<Standard>> GetEvaluationPeriodStandardsMethodologiesAndAcronyms(Guid evaluationPeriodID)
        {
            // The selected column groups must keep this order, because the six generic types in
            // the multi-map call below follow it one for one.
            var query = "SELECT [EvaluationPeriodStandard].*";
            query += "     , [EvaluationPeriod].*";
            query += "     , [Standard].*";
            query += "     , [AuditProgram].*";
            query += "     , [Methodology].*";
            query += "     , [Acronym].* ";
            query += " FROM [EvaluationPeriodStandard] ";
            query += "        LEFT OUTER JOIN [EvaluationPeriod] ON [EvaluationPeriod].Id = [EvaluationPeriodStandard].EvaluationPeriodId ";
            query += "        LEFT OUTER JOIN [Standard] ON [Standard].Id = [EvaluationPeriodStandard].StandardId ";
            query += "        LEFT OUTER JOIN [AuditProgram] ON [AuditProgram].Id = [EvaluationPeriodStandard].AuditProgramId ";
            query += "        LEFT OUTER JOIN [Methodology] ON [Methodology].Id = [EvaluationPeriodStandard].MethodologyId ";
            query += "        LEFT OUTER JOIN [Acronym] ON [Acronym].Id = [EvaluationPeriodStandard].AcronymId ";
            query += " WHERE [EvaluationPeriod].Id = @evaluationPeriodID ";

            var parameters = new DynamicParameters();
            parameters.Add("evaluationPeriodID", evaluationPeriodID);

            using IDbConnection conn = new SqlConnection(SqlHelper.ConnectionString());
            // Each row is split at the Id columns into six objects, and the lambda reassembles
            // them as navigation properties of the link row before returning it.
            var evaluationPeriodStandards = await conn.QueryAsync<DTOModels.EvaluationPeriodStandard, DTOModels.EvaluationPeriod, DTOModels.Standard, DTOModels.AuditProgram, DTOModels.Methodology, DTOModels.Acronym, DTOModels.EvaluationPeriodStandard>(query, (evaluationPeriodStandard, evaluationPeriod, standard, auditProgram, methodology, acronym) =>
            {
                evaluationPeriodStandard.EvaluationPeriod = evaluationPeriod;
                evaluationPeriodStandard.Standard = standard;
                evaluationPeriodStandard.AuditProgram = auditProgram;
                evaluationPeriodStandard.Methodology = methodology;
                evaluationPeriodStandard.Acronym = acronym;

                return evaluationPeriodStandard;
            }, parameters);

            // Only the Standard of each link row is returned, one entry per row, so a standard
            // tied to several audit program and methodology pairs appears several times.
            return evaluationPeriodStandards.Select(x => _mapper.Map<Standard>(x.Standard)).ToList();
        }
        #endregion

        #region public async Task<bool> AddEvaluationPeriodStandards(List<Standard> standardsToAdd, Guid evaluationPeriodID)
        /// <summary>
        /// This function adds standards to an evaluation period
        /// </summary>
        /// <param name="standardsToAdd"></param>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> Task<bool> </returns>
        public async Task<bool> AddEvaluationPeriodStandards(List<Standard> standardsToAdd, Guid evaluationPeriodID)
        {
            // The connection is opened explicitly below because the transaction needs an open
            // connection before any command runs.
            using (var conn = new SqlConnection(SqlHelper.ConnectionString()))
            {
                // STEP: use insert operator carefully! Making any small error (missing column, wrong data type, etc.)
                // STEP: in insert statement can cause the subsequent insert operations to fail
                var queryToInsert = "INSERT INTO [EvaluationPeriodStandard] (Id, StandardId, MethodologyId, AuditProgramId, AcronymId, EvaluationPeriodId, [Order]) VALUES (@id, @standardId, @methodologyId, @auditProgramId, @acronymId, @evaluationPeriodId, @order)";
                // Every existing link row of the period is removed first, so the call replaces the
                // period's standards instead of adding to them.
                var queryToDelete = "DELETE FROM [EvaluationPeriodStandard] WHERE EvaluationPeriodId = @evaluationPeriodID";

                var auditProgramsQuery = "SELECT * FROM [AuditProgram] WHERE ParentId = @id";
                var acronymsQuery = "SELECT * FROM [Acronym] WHERE StandardId = @id";
                var methodologiesQuery = "SELECT * FROM [Methodology] WHERE StandardId = @id";

                // The connection is opened before BeginTransaction, which fails on a closed
                // connection.
                await conn.OpenAsync();
                // The delete, lookups and inserts all run in this transaction, so a failure before
                // Commit leaves the period's previous rows in place when the transaction is
                // disposed.
                using var transaction = conn.BeginTransaction();

                // STEP: delete existing evaluation period standards
                var successToDelete = await conn.ExecuteAsync(queryToDelete, new { evaluationPeriodID }, transaction);

                // STEP: create group combinations of standards-audit programs, standards-acronym and standards-methodology
                int order = 0;
                // The order counter is not reset per standard, so rows continue numbering across
                // standards. Example: a first standard giving 2 rows uses 0 and 1, and the next
                // standard starts at 2. An empty list still commits the delete and leaves the
                // period with no links.
                foreach (var standardToAdd in standardsToAdd)
                {
                    // STEP: get the child audit programs associated with a standard
                    var auditPrograms = await conn.QueryAsync<DTOModels.AuditProgram>(auditProgramsQuery, new { id = standardToAdd.ID.ToString().ToUpper() }, transaction);
                    
                    // STEP: get the standard's acronym
                    var acronym = await conn.QueryFirstAsync<DTOModels.Acronym>(acronymsQuery, new { id = standardToAdd.ID.ToString().ToUpper() }, transaction);

                    // STEP: get the standard's methodologies
                    var methodologies = await conn.QueryAsync<DTOModels.Methodology>(methodologiesQuery, new { id = standardToAdd.ID.ToString().ToUpper() }, transaction);

                    // QueryFirstAsync above throws when a standard has no acronym, which rolls
                    // back the whole call. A standard with no audit programs or no methodologies
                    // simply adds no rows.
                    foreach (var auditProgram in auditPrograms)
                    {
                        // Every audit program of the standard is paired with every methodology of
                        // the standard, and the check below keeps only the matching pairs.
                        foreach (var methodology in methodologies)
                        {
                            // A pair is kept when the methodology's StandardId string equals the
                            // audit program's ParentId or DefaultParentId string. Example: 2 audit
                            // programs and 3 methodologies that all match give 6 inserted rows.
                            if ((methodology.StandardId.ToString().ToLower() == auditProgram.ParentId.ToString()) ||
                                (methodology.StandardId.ToString().ToLower() == auditProgram.DefaultParentId.ToString()))
                            {
                                // Each inserted row gets a new Guid key and the acronym found for
                                // its standard, and order++ hands out the current value before
                                // incrementing it.
                                var successToCreate = await conn.ExecuteAsync(queryToInsert, new { id = Guid.NewGuid(), standardId = standardToAdd.ID, methodologyId = methodology.Id, auditProgramId = auditProgram.Id, acronymId = acronym.Id, evaluationPeriodId = evaluationPeriodID, order = order++ }, transaction);
                            }
                        }
                    }
                }
                // Nothing is written permanently until this commit, which makes the delete and all
                // inserts visible together.
                transaction.Commit();
                // Close is called inside the using block, and disposing the connection afterwards
                // also releases it.
                conn.Close();
            }

            // True is returned whenever the commit is reached; any failure ends in an exception
            // instead of false.
            return true;
        }
        #endregion

        #region public async Task<bool> UpdateEvaluationPeriodStandards(Guid evaluationPeriodID, Standard standardToAdd)
        /// <summary>
        /// This function updates an evaluation period with a standard
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <param name="standardToAdd"></param>
        /// <returns> Task<bool> </returns>
        public async Task<bool> UpdateEvaluationPeriodStandards(Guid evaluationPeriodID, Standard standardToAdd)
        {
            // Works like AddEvaluationPeriodStandards, but for a single standard, and the insert
            // skips combinations that already exist.
            using (var conn = new SqlConnection(SqlHelper.ConnectionString()))
            {
                // STEP: use insert operator carefully! Making any small error (missing column, wrong data type, etc.)
                // STEP: in insert statement can cause the subsequent insert operations to fail
                var queryToInsert = "INSERT INTO [EvaluationPeriodStandard] (Id, StandardId, MethodologyId, AuditProgramId, AcronymId, EvaluationPeriodId, [Order])" +
                                    "SELECT NEWID(), @StandardId, @MethodologyId, @AuditProgramId, @AcronymId, @EvaluationPeriodId, @Order WHERE NOT EXISTS (SELECT * FROM [EvaluationPeriodStandard] WHERE StandardId = @StandardId and MethodologyId = @MethodologyId and AuditProgramId = @AuditProgramId and EvaluationPeriodId = @EvaluationPeriodId)";
                // All existing link rows of the period are deleted, so after the commit the period
                // is linked only to standardToAdd.
                var queryToDelete = "DELETE FROM [EvaluationPeriodStandard] WHERE EvaluationPeriodId = @evaluationPeriodID";

                var auditProgramsQuery = "SELECT * FROM [AuditProgram] WHERE ParentId = @id";
                var acronymsQuery = "SELECT * FROM [Acronym] WHERE StandardId = @id";
                var methodologiesQuery = "SELECT * FROM [Methodology] WHERE StandardId = @id";

                // Opened explicitly because BeginTransaction requires an open connection.
                await conn.OpenAsync();
                // Delete, lookups and inserts share this transaction, so an exception before
                // Commit leaves the old rows intact.
                using var transaction = conn.BeginTransaction();

                // The delete runs first so that the NOT EXISTS check in the insert only sees rows
                // written by this call.
                await conn.ExecuteAsync(queryToDelete, new { evaluationPeriodID }, transaction);

                // The standard ID is sent as an upper-case string and SQL Server converts it to
                // compare with the ParentId column.
                var auditPrograms = await conn.QueryAsync<DTOModels.AuditProgram>(auditProgramsQuery, new { id = standardToAdd.ID.ToString().ToUpper() }, transaction);
                // QueryFirstAsync throws when the standard has no acronym, which aborts the call
                // before any insert.
                var acronym = await conn.QueryFirstAsync<DTOModels.Acronym>(acronymsQuery, new { id = standardToAdd.ID.ToString().ToUpper() }, transaction);
                // When this returns no rows, the nested loops insert nothing and the period is
                // left with no links after the commit.
                var methodologies = await conn.QueryAsync<DTOModels.Methodology>(methodologiesQuery, new { id = standardToAdd.ID.ToString().ToUpper() }, transaction);

                // STEP: create group combinations of standards-audit programs, standards-acronym and standards-methodology
                int order = 0;
                // Order restarts at 0 here because only one standard is processed.
                foreach (var auditProgram in auditPrograms)
                {
                    // Every audit program is tried against every methodology of the standard, and
                    // the check below filters the pairs.
                    foreach (var methodology in methodologies)
                    {
                        // The same match rule as in AddEvaluationPeriodStandards: the
                        // methodology's StandardId string must equal the audit program's ParentId
                        // or DefaultParentId string.
                        if ((methodology.StandardId.ToString().ToLower() == auditProgram.ParentId.ToString()) ||
                            (methodology.StandardId.ToString().ToLower() == auditProgram.DefaultParentId.ToString()))
                        {
                            // The insert statement generates its own key with NEWID(), and its
                            // WHERE NOT EXISTS clause skips a combination of standard,
                            // methodology, audit program and period that is already stored,
                            // leaving zero rows affected.
                            var successToCreate = await conn.ExecuteAsync(queryToInsert, new { id = Guid.NewGuid(), standardId = standardToAdd.ID, methodologyId = methodology.Id, auditProgramId = auditProgram.Id, acronymId = acronym.Id, evaluationPeriodId = evaluationPeriodID, order = order++ }, transaction);
                        }
                    }
                }

                // Commit makes the delete and the inserts visible together.
                transaction.Commit();
                conn.Close();
            }

            // True means the commit was reached; failures end in exceptions, not false.
            return true;
        }
        #endregion

        #region public bool DeleteEvaluationPeriod(Guid evaluationPeriodID)
        /// <summary>
        /// This function deletes an evaluation period from an engagement
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <returns> bool </returns>
        public bool DeleteEvaluationPeriod(Guid evaluationPeriodID)
        {
            // The row is read and removed through the same context, and both steps finish before
            // the context is disposed.
            using (var dbContext = ContextFactory.Create())
            {
                // First throws InvalidOperationException when no period has this ID, so an unknown
                // ID never reaches the delete.
                EvaluationPeriod evaluationPeriodDomain =
                    _mapper.Map<EvaluationPeriod>(dbContext.EvaluationPeriods.AsNoTracking()
                    .First(p => p.Id == evaluationPeriodID));

                // The loaded row is untracked, so it goes through the domain type and back to a
                // new DTO instance, which Remove attaches and marks as deleted by its key.
                dbContext.EvaluationPeriods.Remove(_mapper.Map<DTOModels.EvaluationPeriod>(evaluationPeriodDomain));
                // SaveChanges issues the delete, and any database error here propagates instead of
                // producing false.
                dbContext.SaveChanges();
                return true;
            }
        }
        #endregion

        #region public EvaluationPeriodExport ExportEvaluationPeriod(Guid evaluationPeriodID, Guid? engagementId)
        /// <summary>
        /// This function returns an EvaluationPeriodExport domain object.
        /// The evaluation period could be associated to a specific engagement or to engagement template.
        /// If associated to an engagement template the 'engagementId' could be null.
        /// </summary>
        /// <param name="evaluationPeriodID"></param>
        /// <param name="engagementId"></param>
        /// <returns> EvaluationPeriodExport </returns>
        public EvaluationPeriodExport ExportEvaluationPeriod(Guid evaluationPeriodID, Guid? engagementId)
        {
            // All reads share this one context and nothing is written back, so the export does not
            // change the database.
            using (var dbContext = ContextFactory.Create())
            {

                EvaluationPeriod evaluationPeriod = _mapper.Map<EvaluationPeriod>(dbContext.EvaluationPeriods.AsNoTracking()
                        .FirstOrDefault(ep => ep.Id == evaluationPeriodID));
                // Link rows are projected to their Standard and Distinct runs in the query, so a
                // standard linked through several audit program and methodology pairs is exported
                // once.
                List<Standard> standards = (from evaluationPeriodStandard in dbContext.EvaluationPeriodStandards.Include(s => s.Standard).Include(s => s.AuditProgram).Include(s => s.Methodology).Include(s => s.Acronym)
                                            where evaluationPeriodStandard.EvaluationPeriodId == evaluationPeriodID
                                            select evaluationPeriodStandard.Standard).Distinct().AsEnumerable().Select(s => _mapper.Map<Standard>(s)).ToList();
                // All citations are loaded with their Standard, so the relationship filter below
                // can test each citation's standard in memory.
                List<DTOModels.Citation> existingCitations = dbContext.Citations.Include(s => s.Standard).ToList();
                // All standards are loaded once so the loop below can look up each
                // ObjectiveStandard target without further queries.
                List<DTOModels.Standard> existingStandards = dbContext.Standards.ToList();

                // This list collects every relationship written to the export,
                // Objective-to-Standard first and then Objective-to-Citation.
                List<ExportItemRelationship> exportItemRelationships = new List<ExportItemRelationship>();

                // This is the DbSet itself, so the loop below still queries it when enumerating.
                var ObjectiveStandards = dbContext.ObjectiveStandards;

                Func<DTOModels.ObjectiveStandard, Standard> mapStandard = dtoStandard => _mapper.Map<Standard>(existingStandards.First(standard => standard.Id == dtoStandard.StandardId));
                var objectiveStandards = standards.Join((from objectiveStandard in dbContext.ObjectiveStandards
                                                         select mapStandard(objectiveStandard)
                                                ), m => m, n => n, (m, n) => new { m, n }).Distinct().Select(mn => mn.m);

                Func<DTOModels.ObjectiveCitation, Citation> mapCitation = dtoCitation => _mapper.Map<Citation>(existingCitations.First(citation => citation.Id == dtoCitation.CitationId));
                var objectiveCitations = standards.Join((from objectiveCitation in dbContext.ObjectiveCitations
                                                         select mapCitation(objectiveCitation)
                                                ), m => m.ID, n => n.StandardID, (m, n) => new { m, n }).Distinct().Select(x => x.n);

                // This walks the ObjectiveStandard rows linked to this period's standards. First
                // throws if a row names a StandardId that is
                // missing from Standards.
                foreach (var dtoObjectiveStandard in ObjectiveStandards.AsEnumerable().Where(os => standards.Any(s => s.ID == os.StandardId)))
                {
                    var standardMap = existingStandards.First(standard => standard.Id == dtoObjectiveStandard.StandardId);
                    exportItemRelationships.Add(new ExportItemRelationship
                    {
                        SourceId = dtoObjectiveStandard.ObjectiveId,
                        SourceType = RelationshipTypeEnum.Objective.EnumToString(),
                        TargetId = standardMap.Id,
                        TargetType = RelationshipTypeEnum.Standard.EnumToString(),
                        RelationshipType = ItemRelationshipTypeEnum.Mapped.EnumToString()
                    });
                };

                // Every ObjectiveCitation row whose citation belongs to this period's standards is
                // exported as an Objective-to-Citation Mapped relationship.
                var objectiveCitationRelations = dbContext.ObjectiveCitations.AsEnumerable().Where(x => existingCitations.Any(c => c.Id == x.CitationId && c.Standard != null && standards.Any(s => s.ID == c.Standard.Id))).Select(x => new ExportItemRelationship
                {
                    SourceId = x.ObjectiveId,
                    SourceType = RelationshipTypeEnum.Objective.EnumToString(),
                    TargetId = x.CitationId,
                    TargetType = RelationshipTypeEnum.Citation.EnumToString(),
                    RelationshipType = ItemRelationshipTypeEnum.Mapped.EnumToString()
                });

                // AddRange enumerates the deferred query, loading all ObjectiveCitation rows and
                // filtering them in memory. Example: a citation whose Standard is null, or belongs
                // to a standard outside this period, is left out.
                exportItemRelationships.AddRange(objectiveCitationRelations);

                Action<DTOModels.ItemRelationship> action = dtoStandard =>
                {
                    if (dtoStandard.TargetId != null)
                    {
                        if (standards.Any(s => s.ID == (Guid)dtoStandard.TargetId))
                        {
                            dtoStandard.TargetId = Guid.NewGuid();
                        }
                    }
                };

                // The export carries only the standards and the relationships; the period's own
                // fields are not copied into it.
                var exportEvaluationPeriod = new EvaluationPeriodExport { };

                // These are the distinct standards of the period, mapped to domain objects.
                exportEvaluationPeriod.Standards = standards;
                // The list now holds the Objective-to-Standard entries followed by the
                // Objective-to-Citation entries.
                exportEvaluationPeriod.ExportItemRelationship = exportItemRelationships;

                return exportEvaluationPeriod;
            };
        }
        #endregion

        #region public void ImportEvaluationPeriod(EvaluationPeriodExport evaluationPeriodExport, Guid evaluationPeriodID)
        /// <summary>
        /// This function imports into an engagement or template an evaluation period.
        /// </summary>
        /// <param name="evaluationPeriodExport"></param>
        /// <param name="evaluationPeriodID"></param>
        public void ImportEvaluationPeriod(EvaluationPeriodExport evaluationPeriodExport, Guid evaluationPeriodID)
        {
            // Every relationship change is made through this one context and saved by the single
            // SaveChanges at the end.
            using (var dbContext = ContextFactory.Create())
            {
                // The citation names loaded here are the set that the renaming action below avoids
                // when it makes a name unique.
                List<DTOModels.Citation> existingCitations = dbContext.Citations.Include(s => s.Standard).ToList();
                List<DTOModels.Standard> existingStandards = dbContext.Standards.ToList();

                Func<DTOModels.ObjectiveStandard, Standard> mapStandard = dtoStandard => _mapper.Map<Standard>(existingStandards.First(standard => standard.Id == dtoStandard.StandardId));
                var objectiveStandards = evaluationPeriodExport.Standards.Join((from objectiveStandard in dbContext.ObjectiveStandards
                                                                                select mapStandard(objectiveStandard)
                                                ), m => m, n => n, (m, n) => new { m, n }).Distinct().Select(mn => mn.m);

                Func<DTOModels.ObjectiveCitation, Citation> mapCitation = dtoCitation => _mapper.Map<Citation>(existingCitations.First(citation => citation.Id == dtoCitation.CitationId));
                var objectiveCitations = evaluationPeriodExport.Standards.Join((from objectiveCitation in dbContext.ObjectiveCitations
                                                                                select mapCitation(objectiveCitation)
                                                ), m => m.ID, n => n.StandardID, (m, n) => new { m, n }).Distinct().Select(x => x.n);

                // Only the first exported standard is passed, and the period's existing links are
                // replaced by it in a separate connection and transaction that commit before this
                // context saves. An export with no standards throws here.
                UpdateEvaluationPeriodStandards(evaluationPeriodID, evaluationPeriodExport.Standards[0]).GetAwaiter().GetResult();

                // Runs UniqueItemName on any non-null Name, checking it against the existing
                // citation names and passing 100 as given.
                Action<RelatedItem> action = relatedItem =>
                {
                    if (relatedItem.Name != null)
                    {
                        relatedItem.Name = relatedItem.Name.UniqueItemName(existingCitations.Select(r => r.Name),
                                                                           r => r, relatedItem.Name, 100);
                    }
                };

                Func<ExportItemRelationship, Guid> predicate1 = itemRelationship => itemRelationship.ID;
                var relationships = evaluationPeriodExport.ExportItemRelationship.Where(x => x.SourceType == "Objective").
                                                                                   Join(from objectiveStandard in dbContext.ObjectiveStandards.ToList()
                                                                                        join relationship in evaluationPeriodExport.ExportItemRelationship.Where(x => x.SourceType == "Objective") on objectiveStandard.StandardId equals relationship.SourceId
                                                                                        select objectiveStandard, predicate1, m => m.ObjectiveId, (n, m) => new { n, m }).
                                                                                   Join(from objectiveCitation in dbContext.ObjectiveCitations.ToList()
                                                                                        join relationship in evaluationPeriodExport.ExportItemRelationship.Where(x => x.SourceType == "Objective") on objectiveCitation.CitationId equals relationship.SourceId
                                                                                        select objectiveCitation, nm => predicate1(nm.n), m => m.ObjectiveId, (n, m) => new { n, m }).Select(mnop => mnop.n).Where(q => q != null);

                // STEP: loop through the existing item relationships, for this engagement, remove those items for readd later, do this only if the item have relationship
                // STEP: with other items.
                Action<DTOModels.ItemRelationship> itemrelationshipToRemove = relationship =>
                {
                    // For each incoming relationship, the stored rows are those whose TargetId
                    // equals its SourceId, whose source is an Objective, and whose target is a
                    // Standard or a Citation. They are only marked for removal here and deleted at
                    // SaveChanges.
                    dbContext.ItemRelationships.Where(x => x.TargetId == relationship.SourceId)
                                    .Where(x => x.SourceType == RelationshipTypeEnum.Objective.EnumToString())
                                    .Where(x => x.TargetType == RelationshipTypeEnum.Standard.EnumToString() ||
                                                x.TargetType == RelationshipTypeEnum.Citation.EnumToString()).ToList().ForEach(
                                                    y => dbContext.ItemRelationships.Remove(y));
                };

                // STEP: loop through each item relationship coming in
                Action<DTOModels.ItemRelationship> itemrelationshipToAdd = relationship =>
                {
                    // The incoming relationship type is overwritten, so every imported link is
                    // stored as Mapped.
                    relationship.RelationshipType = ItemRelationshipTypeEnum.Mapped.EnumToString();
                    dbContext.ItemRelationships.Add(relationship);
                };

                evaluationPeriodExport.ExportItemRelationship.Select(_mapper.Map<DTOModels.ItemRelationship>).ToList().ForEach(action);

                // Only relationships whose source is an Objective, the ones the export writes, are
                // taken. The removals run before the adds so that incoming links replace existing
                // ones with the same target instead of duplicating them.
                evaluationPeriodExport.ExportItemRelationship.Where(x => x.SourceType == RelationshipTypeEnum.Objective.EnumToString()).Select(_mapper.Map<DTOModels.ItemRelationship>).ToList().ForEach(itemrelationshipToRemove);

                // Each Map call creates a new DTO instance, so the rows added here are separate
                // objects from those used for the removal pass.
                evaluationPeriodExport.ExportItemRelationship.Where(x => x.SourceType == RelationshipTypeEnum.Objective.EnumToString()).Select(_mapper.Map<DTOModels.ItemRelationship>).ToList().ForEach(itemrelationshipToAdd);

                // Removals and additions are sent in this one SaveChanges, so either both take
                // effect or, if the save fails, neither does.
                dbContext.SaveChanges();
            }
        }
        #endregion

    }
}
