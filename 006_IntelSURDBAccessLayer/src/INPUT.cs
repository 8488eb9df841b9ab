/*
 * Entity row for one input. DCADBHelper joins it to its library on ID_INPUT_LIBRARY plus
 * SESSION_ID and matches lookups on INPUT_DESCRIPTION. INPUT_TYPE becomes ILInput's data type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Intel.SUR.DBAccessLayer
{
    public partial class INPUT
    {
        public int ID_INPUT { get; set; }
        public int ID_INPUT_LIBRARY { get; set; }
        public int ID_BLOB_INPUT { get; set; }
        public int INDEX_IN_BLOB { get; set; }
        public string INPUT_NAME { get; set; }
        public string INPUT_DESCRIPTION { get; set; }
        public int INPUT_TYPE { get; set; }
        public DateTime INPUT_CATALOG_TIME_UTC { get; set; }
        public string GUID { get; set; }
        public long SESSION_ID { get; set; }
    }
}
