/*
 * Identifies a user who owns an item, with a primary flag, and defines equality on those two
 * values.
 */
namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.ComponentModel.DataAnnotations;

    public class Owner : IEquatable<Owner>
    {
        [Required]
        public Guid UserID { get; set; }

        [Required]
        public bool IsPrimary { get; set; }

        [Required]
        public string  DisplayName { get; set; }

        [Required]
        public string  Email { get; set; }

        public bool Equals([AllowNull] Owner other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // DisplayName and Email are ignored, so owners with the same UserID and IsPrimary are
            // equal even if their names differ.
            return this.UserID.Equals(other.UserID) && this.IsPrimary.Equals(other.IsPrimary);
        }

        /// <summary>
        /// Combines both hashes with XOR, so owners equal under Equals share a hash.
        /// </summary>
        public override int GetHashCode() => this.UserID.GetHashCode() ^ this.IsPrimary.GetHashCode();
    }
}
