/*
 * Pairs a significance-of-effect enum value with its display label.
 */
using System;

namespace GALBERIX.ISQM.Domain
{
    public class SignificanceOfEffectType 
    {
        public SignificanceOfEffectTypeEnum Type { get; set; }

        public string Label { get; set; }
    }
}
