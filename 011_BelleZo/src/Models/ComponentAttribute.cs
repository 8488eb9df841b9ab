using System.Runtime.Serialization;

namespace BelleZo.Models
{
    /// <summary>
    /// A data transfer object representing an attribute of an SDL component.
    /// </summary>
    [DataContract]
    public class ComponentAttribute
    {
        #region Public Properties

        /// <summary>
        /// Gets the category the attribute belongs to.
        /// </summary>
        [DataMember]
        public string Category { get; private set; }

        /// <summary>
        /// Gets the name of the attribute.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        [DataMember]
        public string Value { get; private set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// ComponentAttribute constructor.
        /// </summary>
        /// <param name="category">Component attribute category.</param>
        /// <param name="name">Component attribute name.</param>
        /// <param name="value">Component attribute value.</param>
        public ComponentAttribute(string category, string name, string value)
        {
            // No checks are made here; null values are stored as given.
            Category = category;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// ComponentAttribute copy constructor.
        /// </summary>
        /// <param name="componentAttribute">The attribute to copy.</param>
        public ComponentAttribute(MutableComponentAttribute componentAttribute)
        {
            // A null source produces an attribute whose Category, Name and Value are all null,
            // with no exception. DeviceComponent's copy constructor throws on null instead.
            if (componentAttribute == null)
            {
                return;
            }

            Category = componentAttribute.Category;
            Name = componentAttribute.Name;
            Value = componentAttribute.Value;
        }

        #endregion Constructors
    }
}
