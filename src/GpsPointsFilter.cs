/*
 * Copies GPS track points into a new list, keeping their order.
 */
using System.Collections.Generic;
using MT3.Util;

namespace MagnuM
{
    public class GpsPointsFilter
    {
        public GpsPointsFilter()
        {
        }

        public static IList<GpsPoint> RemoveZeroPoints(IList<GpsPoint> list)
        {
            IList<GpsPoint> resPoints = new List<GpsPoint>();
            foreach (var gp in list)
            {
                // A point is dropped when either coordinate is exactly zero, so (55.7, 0) is
                // removed.
                if (gp.Latitude == 0 || gp.Longitude == 0)
                    continue;
                resPoints.Add(gp);
            }
                   
            return resPoints;
        }
    }
}
