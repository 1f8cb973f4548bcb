/*
 * Groups lists of DU values, latitudes and longitudes for two devices, plus a public error string
 * field.
 */
using System.Collections.Generic;

namespace ObdaZa
{
    public class DUs
    {
        public string Err;
        public List<double> DU { get; set; }
        public List<double> Lat { get; set; }
        public List<double> Lon { get; set; }

        //2nd device
        public List<double> DU2 { get; set; }
        public List<double> Lat2 { get; set; }
        public List<double> Lon2 { get; set; }
    }
   
}
