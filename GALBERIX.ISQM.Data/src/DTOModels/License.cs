/*
 * Stores a licence key as a Guid under its own row Id.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public class License
    {
        public Guid Id { get; set; }
        public Guid LicenseKey { get; set; }
    }
}
