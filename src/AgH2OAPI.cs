/*
 * Holds a token and a login ID as settable strings, with no behavior.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Xml.Serialization;

namespace ObdaZa
{
    public class AgH2OAPI
    {
        public string Token { get; set; }
        public string LoginID { get; set; }
    } 
}
