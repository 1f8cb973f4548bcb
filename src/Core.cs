/*
 * Wraps calls to a remote web API: each static method appends an endpoint path to ApiUrl, awaits a
 * DataService call with ConfigureAwait(false), and turns the response into model objects or
 * app-wide values. GetLogin and GetDUs write results into Application.Current.Properties, so other
 * code can read them later. The other methods take a token as a parameter and return null when the
 * expected fields are missing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObdaZa
{
    public class Core
    {
        /// <summary>
        /// Every endpoint URL is built from this base by plain string concatenation, so the value
        /// must end with a slash.
        /// </summary>
        public static string ApiUrl = "https://cropdata.example/api/";

        public static async Task<AgH2OAPI> GetLogin(string username, string pw)
        {

                var items=await DataService.getDataFromService(ApiUrl + "security/token",username,pw).ConfigureAwait(false);

                if (items != null)
                {
                    // The token, login id and both error fields are overwritten together on each
                    // non-null response, so stale values from an earlier login are replaced.
                    Application.Current.Properties["token"] = (string)items["access_token"];
                    Application.Current.Properties["loginid"] = (string)items["loginid"]; 
                    Application.Current.Properties["error"]= (string)items["error"]; 
                    Application.Current.Properties["error_description"] = (string)items["error_description"];

                }
                return null;

        }

        public static async Task<DUs> GetDUs(string token,int id)
        {
                var items = await DataService.getDUDataFromService(ApiUrl + "DUS?id=" + id, token).ConfigureAwait(false);

            // A non-empty Err takes precedence: the result carries only the error and no DU data.
            // When items is null, both checks fail and the method returns null at the end.
            if (items?["Err"] != null && items["Err"] != "")
            {
                return new DUs()
                {
                    Err = items["Err"]


                };

            }
            else if (items?["DU"] != null)
            {
                DUs du = new DUs();

                du.DU = new System.Collections.Generic.List<double>();

                // Each element is converted to double as it is copied, so a non-numeric entry
                // would fail here.
                foreach (double dt in items["DU"])
                {
                    du.DU.Add(dt);

                }

                // Lat and Lon are always created, so they are empty lists rather than null when
                // the response omits them.
                du.Lat = new List<double>();
                if (items["Lat"] != null)
                {
                    foreach (double dt in items["Lat"])
                    {
                        du.Lat.Add(dt);

                    }
                }

                du.Lon = new List<double>();

                if (items["Lon"] != null)
                {
                    foreach (double dt in items["Lon"])
                    {
                        du.Lon.Add(dt);

                    }
                }

                // DU2, Lat2 and Lon2 are created only when DU2 is present; otherwise they stay at
                // their default.
                if (items["DU2"] != null)
                {
                    du.DU2 = new List<double>();

                    foreach (double dt in items["DU2"])
                    {
                        du.DU2.Add(dt);

                    }//foreach

                    du.Lat2 = new List<double>();

                    if (items["Lat2"] != null)
                    {
                        foreach (double dt in items["Lat2"])
                        {
                            du.Lat2.Add(dt);

                        }
                    }//lat2 if

                    du.Lon2 = new List<double>();

                    if (items["Lon2"] != null)
                    {
                        foreach (double dt in items["Lon2"])
                        {
                            du.Lon2.Add(dt);

                        }
                    }//lon2 if

                }//du2 if

                // The fallbacks "" and "false" ensure both keys hold a string after every
                // successful fetch, so later reads of these properties find a value.
                if (items["Duration"] != null)
                {
                    Application.Current.Properties["duration"] = (string)items["Duration"];
                }
                else
                {
                    Application.Current.Properties["duration"] = "";
                }

                if (items["Second36"] != null)
                {
                    Application.Current.Properties["Second36"] = (string)items["Second36"];
                }
                else
                {
                    Application.Current.Properties["Second36"] = "false";
                }
                return du;
            }


            return null;
        }

        public static async Task<DUFV> PutDUs(string token, string id,Newtonsoft.Json.Linq.JObject json)
        {
            var items = await DataService.putDUDataToService(ApiUrl + "DUS?id=" + id, token, json).ConfigureAwait(false);
            // DU and FV must both be present; Err is copied into DUEr as it is, even when absent.
            if (items?["DU"] != null && items["FV"] != null)
            {


                    return new DUFV()
                    {
                        DU = items["DU"],
                        FV = items["FV"],
                        DUEr = items["Err"]


                    };

            }

            return null;
        }

        public static async Task<Accounts> GetAccounts(string token,string id)
        {
            var items = await DataService.getAccountsDataFromService( ApiUrl + "Accounts?id=" + id, token).ConfigureAwait(false);
            if (items?["Account"]!= null)
            {
                Accounts accs = new Accounts();
                accs.Account = new List<Account>();

                foreach (var acc in items["Account"])
                {
                    // Each account entry is turned back into JSON text and parsed again, and its
                    // fields are then read by name, with CompanyID cast to int.
                    var dserial = Newtonsoft.Json.JsonConvert.DeserializeObject(acc.ToString());

                    var a = new Account()
                    {
                        CompanyName = (string)dserial["CompanyName"],
                        CompanyID = (int)dserial["CompanyID"],
                    };
                    accs.Account.Add(a);
                }

                return accs;
            }
            // Reached when there is no response or it has no Account field.
            return null;
        }

    }


}
