using System;
using System.Collections.Generic;

namespace MagnuM
{
    /// <summary>
    /// One position of a system: coordinates and the time they were taken.
    /// </summary>
    public class GpsPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Reads the tracking server's "lat", "lng" and "lastping" (unix seconds); a missing key
        /// leaves its value as it was.
        /// </summary>
        public void SetInfo(Dictionary<string, string> info)
        {
            string value;
            if (info.TryGetValue("lat", out value))
                Latitude = value.ToDouble();
            if (info.TryGetValue("lng", out value))
                Longitude = value.ToDouble();
            if (info.TryGetValue("lastping", out value))
                Date = value.ToDouble().UnixToDateTime();
        }
    }
}
