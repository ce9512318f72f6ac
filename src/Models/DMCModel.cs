/*
 * Holds a response made of a success flag, a total count and a list of rows, each row carrying
 * four string fields.
 */
using System.Collections.Generic;

namespace CyleRa.MES.Models
{
    public class MesResponseDMC
    {
        public List<RowsItemDMC> rows { get; set; }
        public bool success { get; set; }
        public int total { get; set; }
    }
    public class RowsItemDMC
    {
        public string dmcCode { get; set; }
        public string identification { get; set; }
        public string completionFlag { get; set; }
        public string reason { get; set; }
    }

}
