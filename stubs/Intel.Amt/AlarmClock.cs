// Stand-in for the Intel AMT SDK (a device): the alarm clock (timed wake-up) of the device.
using Intel.Manageability.Exceptions;

namespace Intel.Manageability.AlarmClock
{
    public class AlarmInterval
    {
        public int Days { get; }
        public int Hours { get; }
        public int Minutes { get; }

        public AlarmInterval(int days, int hours, int minutes)
        {
            Days = days;
            Hours = hours;
            Minutes = minutes;
        }
    }

    public interface IAlarmClock
    {
        void SetRecurringAlarm(DateTime startTime, AlarmInterval interval);
        void DeleteAllAlarms();
    }

    internal class AlarmClock : IAlarmClock
    {
        private readonly AmtDevice _device;

        internal AlarmClock(AmtDevice device)
        {
            _device = device;
        }

        public void SetRecurringAlarm(DateTime startTime, AlarmInterval interval)
        {
            if (startTime <= DateTime.Now)
            {
                throw new ManageabilityException("Alarm start time must lie in the future");
            }
            _device.Change(d => d.Alarms.Add(new AlarmEntry { Start = startTime, Days = interval.Days, Hours = interval.Hours, Minutes = interval.Minutes }));
        }

        public void DeleteAllAlarms()
        {
            _device.Change(d => d.Alarms.Clear());
        }
    }
}
