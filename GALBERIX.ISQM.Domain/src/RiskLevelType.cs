/*
 * Pairs a risk level enum value with its display label.
 */
using System;

namespace GALBERIX.ISQM.Domain
{
    public class RiskLevelType
    {
        public RiskLevelTypeEnum Type { get; set; }

        public string Label { get; set; }
    }
}
