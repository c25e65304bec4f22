using GALBERIX.ISQM.Domain;
using GALBERIX.ISQM.Domain.Import;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALBERIX.ISQM.Data
{
    /// <summary>
    /// an instance of this object will retrieve all validation data for import validator
    /// </summary>
    public interface IValidationService
    {
        /// <summary>
        /// validate metadata is valid (nothing updated outside of allowed characteristic)
        /// </summary>
        void ValidateBaseMetadata(BaseMetadata updated, BaseMetadata existing);


        /// <summary>
        /// Return an object of lists of "existing" objects for import validator.
        /// </summary>
        /// <param name="evaluationPeriodID">Evaluation Period ID.</param>
        /// <returns><see cref="Dictionary{TKey, TValue}"/> of <see cref="List{ExistingItem}"/>.</returns>
        Task<Dictionary<string, List<ExistingItem>>> GetAllPreExistingItemsByEvaluationPeriod(Guid evaluationPeriodID);
    }
}
