/*
 * Immutable view of an update's id, name, description, version, size and state, filled either from
 * explicit values or by copying an Update object.
 */
namespace BelleZo.Models
{
    /// <summary>
    /// Represents an immutable <see cref="Update"/> object.
    /// </summary>
    public class ReadOnlyUpdate
    {
        #region Properties

        public uint Id { get; }

        public string Name { get; }

        public string Description { get; }

        public string Version { get; }

        public uint Size { get; }

        public UpdateState UpdateState { get; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Values are stored without checks, so validity is up to the caller.
        /// </summary>
        public ReadOnlyUpdate(uint id, string name, string description, string version, uint size, UpdateState updateState)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Version = version;
            this.Size = size;
            this.UpdateState = updateState;
        }

        public ReadOnlyUpdate(Update update)
        {
            // With a null update the constructor returns at once, so Id and Size stay 0, the
            // strings stay null and UpdateState keeps its default value.
            if (update is null)
            {
                return;
            }

            this.Id = update.Id;
            this.Name = update.Name;
            this.Description = update.Description;
            this.Version = update.Version;
            this.Size = update.Size;
            this.UpdateState = update.UpdateState;
        }

        #endregion Constructors
    }
}
