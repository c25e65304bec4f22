using GALBERIX.ISQM.Core.Exceptions;
using GALBERIX.ISQM.Core.Extensions;
using GALBERIX.ISQM.Core.Resources;
using GALBERIX.ISQM.Core.Services.Cache;
using GALBERIX.ISQM.Data;
using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Create;
using GALBERIX.ISQM.Domain.Read;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Logic
{
  /// <summary>
  /// Service-level rules for evaluation periods: overlap checks, frozen checks, roll-forward
  /// preconditions, and a cached current-period id. Persistence is delegated to the repository.
  /// </summary>
  public class EvaluationPeriodService : IEvaluationPeriodService
  {
    private IStringLocalizer<EvaluationPeriodService> _localizer;
    private IStringLocalizer<SharedTranslations> _sharedLocalizer;
    private IEvaluationPeriodRepository _repository;
    const string TEXT_EVALUATION_PERIOD_DATE_RANGE_CONFLICT = "TEXT_EVALUATION_PERIOD_DATE_RANGE_CONFLICT";
    const string TEXT_CURRENT_EVALUATION_PERIOD_NOT_FOUND = "TEXT_CURRENT_EVALUATION_PERIOD_NOT_FOUND";
    const string TEXT_EVALUATION_PERIOD_FROZEN = "TEXT_EVALUATION_PERIOD_FROZEN";
    const string TEXT_EVALUATION_PERIOD_NOT_EVALUATED = "TEXT_EVALUATION_PERIOD_NOT_EVALUATED";
    const string TEXT_EVALUATION_PERIOD_ENDS_AFTER_START = "TEXT_EVALUATION_PERIOD_ENDS_AFTER_START";
    const string TEXT_EVALUATION_PERIOD_ALREADY_ROLLED_FORWARD = "TEXT_EVALUATION_PERIOD_ALREADY_ROLLED_FORWARD";
    const string TEXT_RELATED_ITEMS_FOUND = "TEXT_RELATED_ITEMS_FOUND";
    /// <summary>
    /// The expiration time in minutes for the cached evaluation period items
    /// </summary>
    const int CACHE_DEFAULT_EXPIRATION_MINUTES = 30;
    /// <summary>
    /// The key for a cached item indicating the name of the current evaluation period
    /// </summary>
    const string CACHE_KEY_CURRENT_PERIOD = "CurrentEvaluationPeriod";
    private ICache _cache;

    public EvaluationPeriodService(
      IEvaluationPeriodRepository repository,
      IStringLocalizer<EvaluationPeriodService> localizer,
      ICache cache,
      IStringLocalizer<SharedTranslations> sharedLocalizer)
    {
      _repository = repository;
      _localizer = localizer;
      _cache = cache;
      _sharedLocalizer = sharedLocalizer;
    }

    public async Task<EvaluationPeriod> CreateEvaluationPeriod(NewEvaluationPeriod newEvaluationPeriod)
    {
      // Validate if it doesn't it overlaps any other existing EvaluationPeriod
      if (_repository.IsEvaluationPeriodDateRangeAvailable(newEvaluationPeriod.StartDate, newEvaluationPeriod.EndDate))
      {
        return await _repository.CreateEvaluationPeriod(newEvaluationPeriod);
      }
      // Throw a conflict exception about the overlapping date range
      throw new ConflictException(_localizer[TEXT_EVALUATION_PERIOD_DATE_RANGE_CONFLICT]);
    }

    public async Task DeleteEvaluationPeriod(Guid id, bool softDelete = true)
    {
      // The frozen check and the related-items check apply only to soft deletes. A hard delete
      // skips both and removes the period even when related items exist.
      if (softDelete)
        // This operation fails with an exception if it's frozen
        await ValidateIsNotFrozen(id);
      // when its only soft delete should account the extra properties if not the item should be removed even with related elements
      if (await _repository.HasRelatedItems(id) && softDelete)
        throw new ConflictException(_localizer[TEXT_RELATED_ITEMS_FOUND]);
      // This is reached only when the period is not frozen and has no related items, or when
      // softDelete is false.
      await _repository.DeleteEvaluationPeriod(id, softDelete);
    }

    public async Task FreezeEvaluationPeriod(Guid id)
    {
      await _repository.FreezeEvaluationPeriod(id);
    }

    public async Task UnFreezeEvaluationPeriod(Guid id)
    {
      await _repository.UnFreezeEvaluationPeriod(id);
    }

    public async Task RestoreEvaluationPeriod(Guid id)
    {
      await _repository.RestoreEvaluationPeriod(id);
    }

    /// <summary>
    /// Rolling forward requires three things: the source has not rolled forward yet, the source is
    /// evaluated, and the target starts no earlier than the source ends. A target starting on the
    /// same day the source ends passes the check.
    /// </summary>
    public async Task RollEvaluationPeriodForward(Guid fromId, Guid toId)
    {
      // Not possible to roll forwars anything already rolled forwards
      var fromEvaluationPeriod = this.GetEvaluationPeriod(fromId).Result;
      // Evaluation order matters here: the already-rolled-forward check runs before the
      // not-evaluated check.
      if (fromEvaluationPeriod.HasRolledForward)
        throw new ConflictException(_localizer[TEXT_EVALUATION_PERIOD_ALREADY_ROLLED_FORWARD]);
      // Not possible to roll forwards anything not evaluated
      if (!fromEvaluationPeriod.Evaluated)
        throw new ConflictException(_localizer[TEXT_EVALUATION_PERIOD_NOT_EVALUATED]);
      // EvaluationPeriod where to roll should not start before current has ended
      var toEvaluationPeriod = this.GetEvaluationPeriod(toId).Result;
      // The comparison is strict. With from.EndDate = 31 Dec and to.StartDate = 31 Dec, the roll
      // forward is allowed.
      if (toEvaluationPeriod.StartDate < fromEvaluationPeriod.EndDate)
        throw new ConflictException(_localizer[TEXT_EVALUATION_PERIOD_ENDS_AFTER_START]);
        await _repository.RollEvaluationPeriodForward(fromId, toId);
    }

    /// <summary>
    /// This returns the cached id when present. Otherwise it asks the repository, and if that
    /// yields an empty id it creates a calendar-year period, then caches the result for 30 minutes.
    /// </summary>
    public async Task<Guid> GetCurrentEvaluationPeriodId()
    {
      var cacheKey = CACHE_KEY_CURRENT_PERIOD;
      // Get from cache
      Guid? currentEvaluationPeriodId = await _cache.Get<Guid?>(cacheKey);
      if (!currentEvaluationPeriodId.HasValue)
      {
        try
        {
          currentEvaluationPeriodId = await _repository.GetCurrentEvaluationPeriodId();
          // An empty Guid from the repository is treated as "no current period".
          if (currentEvaluationPeriodId.ToGuid().Equals(Guid.Empty))
          {
            // Create a fake current EvaluationPeriod if not exists
            EvaluationPeriod exeval = await CreateEvaluationPeriod(
              new NewEvaluationPeriod()
              {
                Description = $"CY {DateTime.Now.Year}",
                StartDate = new DateTime(DateTime.Now.Year, 1, 1),
                EndDate = new DateTime(DateTime.Now.Year, 12, 31)
              });
            // The created period goes through CreateEvaluationPeriod, so the overlap check still
            // applies. If the calendar year overlaps an existing period, a ConflictException
            // surfaces here instead of an id.
            currentEvaluationPeriodId = exeval.ID;
          }
          // Add to cache
          await _cache.Set(cacheKey, currentEvaluationPeriodId, DateTime.Now.AddMinutes(CACHE_DEFAULT_EXPIRATION_MINUTES));
        }
        catch (Exception ex)
        {
          // Rethrowing with "throw ex" resets the stack trace to this line.
          throw ex;
        }
      }
      // By this point the value is always set, either from the cache, the repository, or the newly
      // created period.
      return currentEvaluationPeriodId.Value;
    }

    public async Task ValidateIsNotFrozen(Guid id)
    {
      await _repository.ValidateIsNotFrozen(id);
    }

    public async Task<IEnumerable<EvaluationPeriodListItem>> GetAllEvaluationPeriodList(
      bool isDescending = true,
      bool includeFrozen = true)
    {
      return await _repository.GetAllEvaluationPeriodList(isDescending, includeFrozen);
    }

    public async Task<ReadAllEvaluationPeriods> GetAllEvaluationPeriods(
        int page = 0,
        int pageSize = 20,
        string searchParameters = null,
        EvaluationPeriodOrderBy orderBy = EvaluationPeriodOrderBy.EndDate,
        bool isDescending = true)
    {
      if (page < 0) page = 0;
      if (pageSize <= 0) pageSize = 20;
      if (pageSize > 300) pageSize = 300; //Upper limit cap
      return await _repository.GetAllEvaluationPeriods(page, pageSize, searchParameters, orderBy, isDescending);
    }

    public async Task<EvaluationPeriod> GetEvaluationPeriod(Guid id)
    {
      return await _repository.GetEvaluationPeriod(id);
    }

    /// <summary>
    /// The frozen flag is read from the object passed in, not reloaded from the repository.
    /// </summary>
    public async Task UpdateEvaluationPeriod(EvaluationPeriod evaluationPeriod)
    {
      // Check it is not frozen and not allow the update if it's
      if (evaluationPeriod.IsFrozen)
      {
        throw new UpdateConflictException(_sharedLocalizer[TEXT_EVALUATION_PERIOD_FROZEN]);
      }
      // Passing the period's own ID lets the availability check skip the record being updated, so
      // its current range does not count as an overlap.
      bool dateRangeIsAvailable = _repository
        .IsEvaluationPeriodDateRangeAvailable(evaluationPeriod.StartDate, evaluationPeriod.EndDate, evaluationPeriod.ID);
      // Validate if it doesn't it overlaps any other existing EvaluationPeriod
      if (dateRangeIsAvailable)
        await _repository.UpdateEvaluationPeriod(evaluationPeriod);
      else // Throw a conflict exception about the overlapping date range
        throw new ConflictException(_localizer[TEXT_EVALUATION_PERIOD_DATE_RANGE_CONFLICT]);
    }
  }
}
