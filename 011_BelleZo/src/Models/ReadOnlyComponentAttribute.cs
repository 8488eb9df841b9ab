/*
 * Holds one category, name and value that cannot be changed after construction, built either from
 * raw strings or by copying a ComponentAttribute.
 */
namespace BelleZo.Models
{
    /// <summary>
    /// Represents an immutable <see cref="ComponentAttribute"/> object.
    /// </summary>
    public class ReadOnlyComponentAttribute
    {
        #region Properties

        public string Category { get; }

        public string Name { get; }

        public string Value { get; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Stores the given strings as they are, including null.
        /// </summary>
        public ReadOnlyComponentAttribute(string category, string name, string value)
        {
            this.Category = category;
            this.Name = name;
            this.Value = value;
        }

        public ReadOnlyComponentAttribute(ComponentAttribute componentAttribute)
        {
            // A null source returns early, so all three properties stay null rather than throwing.
            if (componentAttribute is null)
            {
                return;
            }

            this.Category = componentAttribute.Category;
            this.Name = componentAttribute.Name;
            this.Value = componentAttribute.Value;
        }

        #endregion Constructors
    }
}
