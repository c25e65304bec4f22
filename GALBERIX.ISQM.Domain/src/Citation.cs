namespace GALBERIX.ISQM.Domain
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Standards referred to in objectives and requirements
    /// </summary>
    public class Citation
    {
        /// <summary>
        /// A citation belongs to one standard through StandardID.
        /// </summary>
        [Required]
        public Guid ID { get; set; }

        [Required]
        public Guid StandardID { get; set; }

        [Required]
        public string Name { get; set; }

        public string StandardOrder { get; set; }
    }
}
