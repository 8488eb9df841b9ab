/*
 * Entity row for one input library in one session. DCADBHelper joins it to INPUT on
 * ID_INPUT_LIBRARY plus SESSION_ID and compares NAME case-insensitively; UNLOAD_TIME_UTC is stored
 * as text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Intel.SUR.DBAccessLayer
{
    public partial class INPUT_LIBRARIES
    {
        public int ID_INPUT_LIBRARY { get; set; }
        public string NAME { get; set; }
        public string FILE_NAME { get; set; }
        public string VERSION { get; set; }
        public string GUID { get; set; }
        public DateTime LOAD_TIME_UTC { get; set; }
        public string UNLOAD_TIME_UTC { get; set; }
        public int DYNAMIC { get; set; }
        public long SESSION_ID { get; set; }
    }
}
