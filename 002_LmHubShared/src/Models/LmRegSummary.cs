/*
 * Counters for a registrations report, split into valid and expired totals by trial and live type,
 * plus counts expiring within 7 and 30 days; all start at 0.
 */
namespace LmHub.Shared.Models
{
    public class LmRegSummary
    {
        public int Total_valid { get; set; } = 0;
        public int Total_expired { get; set; } = 0;

        public int Trials_valid { get; set; } = 0;
        public int Trials_expired { get; set; } = 0;

        public int Live_valid { get; set; } = 0;
        public int Live_expired { get; set; } = 0;

        public int expiresSoon_7days { get; set; } = 0;
        public int expiresSoon_30days { get; set; } = 0;
    }
}
