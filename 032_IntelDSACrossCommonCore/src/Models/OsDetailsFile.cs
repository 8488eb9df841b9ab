/*
 * Wraps one operating-system collection; IsValid only checks that the collection was set, so an
 * empty collection still counts as valid.
 */
namespace Intel.DSA.CrossCommonCore.Models
{
    public class OsDetailsFile
    {
        public OsDetailsCollection OperatingSystems { get; set; }

        public OsDetailsFile()
        {
        }

        public OsDetailsFile(OsDetailsCollection operatingSystems)
        {
            OperatingSystems = operatingSystems;
        }

        public bool IsValid()
        {
            return OperatingSystems != null;
        }
    }
}
