// Stand-in for the message library of the alarm service (not available here).
namespace NationalInstruments.Skyline.SkylineMessageLibrary.AlarmsMessages
{
    public static class AlarmServiceNames
    {
        /// <summary>The queue that the alarm service's requests are routed to.</summary>
        public const string RoutingParam = "Alarms";
    }
}
