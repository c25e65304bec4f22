/*
 * Join row pairing a test with a finding id; only the test side has a navigation.
 */
using System;

#nullable disable

namespace GALBERIX.ISQM.Data.DTOModels
{
    public partial class TestFinding
    {
        public Guid TestId { get; set; }
        public Guid FindingId { get; set; }

        public virtual Test Test { get; set; }
    }
}
