/*
 * Turns values of several enum types into display text for bindings. It tests the value's type in
 * turn: ticket type, access type, maintenance day, task state and private flag. Most cases use
 * localized resource strings, task states use fixed English names, and any value or type not
 * matched returns the literal "...". Only the forward direction is supported.
 */
using welreTix.client.ServiceModels;
using System;
using System.Windows.Data;

namespace welreTix.client.Converter
{
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The nested type checks repeat the outer test, so each branch runs only for its own
            // enum type.
            if (value is TicketType)
            {
                if (value is TicketType)
                {
                    switch ((TicketType)value)
                    {
                        case TicketType.Support:
                            return Properties.Resources.tickettype_support;
                        case TicketType.Feedback:
                            return Properties.Resources.tickettype_feedback;
                        case TicketType.BugReport:
                            // BugReport, RelayTicket, Commission and ReadonlyCommission get no
                            // resource text and show "...", the same as the fallback.
                            return "...";
                        case TicketType.RelayTicket:
                            return "...";
                        case TicketType.Other:
                            return Properties.Resources.tickettype_other;
                        case TicketType.Commission:
                            return "...";
                        case TicketType.ReadonlyCommission:
                            return "...";
                    }
                }
            }
            else if (value is AccessType)
            {
                if (value is AccessType)
                {
                    switch ((AccessType)value)
                    {
                        case AccessType.AccessAtSpecialTime:
                            return Properties.Resources.accessperiod;
                        case AccessType.AccessNow:
                            return Properties.Resources.accessnow;
                        case AccessType.WaitForAccess:
                            return Properties.Resources.accessrequest;
                        case AccessType.Nothing:
                            return Properties.Resources.accessdenied;
                    }
                }
            }
            else if(value is MaintanceElementEnum)
            {
                if (value is MaintanceElementEnum)
                {
                    switch ((MaintanceElementEnum)value)
                    {
                        case MaintanceElementEnum.Monday:
                            return Properties.Resources.monday;
                        case MaintanceElementEnum.Tuesday:
                            return Properties.Resources.tuesday;
                        case MaintanceElementEnum.Wednesday:
                            return Properties.Resources.wednesday;
                        case MaintanceElementEnum.Thursday:
                            return Properties.Resources.thursday;
                        case MaintanceElementEnum.Friday:
                            return Properties.Resources.friday;
                        case MaintanceElementEnum.Saturday:
                            return Properties.Resources.saturday;
                        case MaintanceElementEnum.Sunday:
                            return Properties.Resources.sunday;
                        case MaintanceElementEnum.TemporaryAccess:
                            return Properties.Resources.date;
                    }
                }
            }
            else if(value is CurrentTaskState)
            {
                // Task states are returned as fixed English names, so they are not localized like
                // the other enums.
                if(value is CurrentTaskState)
                {
                    switch ((CurrentTaskState)value)
                    {
                        case CurrentTaskState.New:
                            return "New";
                        case CurrentTaskState.Running:
                            return "Running";
                        case CurrentTaskState.Paused:
                            return "Paused";
                        case CurrentTaskState.Stopped:
                            return "Stopped";
                        case CurrentTaskState.Closed:
                            return "Closed";
                        case CurrentTaskState.OnHold:
                            return "OnHold";
                        case CurrentTaskState.Blocked:
                            return "Blocked";
                        case CurrentTaskState.Cancelled:
                            return "Cancelled";
                    }
                }
            }
            else if(value is PrivateTicket)
            {
                if (value is PrivateTicket)
                {
                    PrivateTicket e = (PrivateTicket)value;
                    if(e == PrivateTicket.No)
                    {
                        return Properties.Resources.publictickettext;
                    }
                    else if(e == PrivateTicket.Yes)
                    {
                        return Properties.Resources.privatetickettext;
                    }
                }
            }
            // Reached for unmatched types, for null, and for enum values with no case above.
            return "...";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Convert is implemented, so bindings must be one-way.
            throw new NotImplementedException();
        }
    }
}
