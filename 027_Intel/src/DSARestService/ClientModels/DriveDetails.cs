using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DSARestService.ClientModels
{
    public class DriveDetails
    {
        public string Caption { get; set; }
        public List<Dictionary<string, string>> Properties { get; }

        public DriveDetails()
        {
            Properties = new List<Dictionary<string, string>>();
        }
    }
}
