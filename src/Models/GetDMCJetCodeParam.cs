/*
 * Bundles equipNum, containerCode and a list of identification strings; internal, so usable only
 * inside its own assembly.
 */
using System.Collections.Generic;

namespace CyleRa.MES.Models
{
    internal class GetDMCJetCodeParam
    {
        public string equipNum { get; set; }
        public string containerCode { get; set; }
        public List<string> identificationList { get; set; }
    }
 
}
