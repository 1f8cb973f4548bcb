/*
 * Defines data holders: DU, FV and DUEr strings, and an account list of company names and IDs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdaZa
{
    public class DUFV
    {
        public string DU { get; set; }
        public string FV { get; set; }
        public string DUEr { get; set; }
    }

    public class Accounts
    {
        public List<Account> Account { get; set; }
    }

    public class Account
    {
        /// <summary>
        /// JsonProperty fixes the Newtonsoft.Json key, so renaming the property keeps serialized
        /// names unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "CompanyName")]
        public string CompanyName { get; set; }
        [JsonProperty(PropertyName = "CompanyID")]
        public int CompanyID { get; set; }
    }
}
