namespace BelleZo.Models
{
    /// <summary>
    /// A mutable ComponentAttribute.
    /// </summary>
    public class MutableComponentAttribute
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the category the attribute belongs to.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the attribute.
        /// </summary>
        public string Value { get; set; }

        #endregion Public Properties

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MutableComponentAttribute()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="componentAttribute"></param>
        public MutableComponentAttribute(MutableComponentAttribute componentAttribute)
        {
            // A null source leaves all three properties null. Strings are immutable, so sharing
            // them with the source keeps the copy independent.
            if (componentAttribute == null)
            {
                return;
            }

            Category = componentAttribute.Category;
            Name = componentAttribute.Name;
            Value = componentAttribute.Value;
        }
    }
}
