/*
 * Holds one timekeeper's initials, name parts and a nullable inactive flag, filled from rows by
 * TimeKeeperModelMap.
 */
using LorraTia.DataAccessLayer.Common;

namespace LorraTia.Domain.TimeKeeper.Model
{
    public class TimeKeeperModel
    {
        public string timeKeepersInitials { get; set; }
        public string firstName { get; set; }
        public string middleInitial { get; set; }
        public string lastName { get; set; }
        public bool? inactive { get; set; }
    }
}
