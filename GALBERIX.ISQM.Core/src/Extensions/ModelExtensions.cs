/*
 * Throws a ValidationException unless the model's runtime type exactly equals the given type, so
 * derived types fail too.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GALBERIX.ISQM.Core.Extensions
{
    public static class ModelExtensions
    {
        public static void ValidateModelType(this object model, Type type)
        {
            if (model.GetType() != type)
                throw new ValidationException($"The given model is not of type {type.Name}");
        }
    }
}
