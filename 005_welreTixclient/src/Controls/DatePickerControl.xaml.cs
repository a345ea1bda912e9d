/*
 * Lets the user pick a month and day of the current year from two combo boxes and exposes the
 * result as the bindable PickedDate. On load, the month list is filled from the current culture
 * and set to the current month. Each month change refills the days for that month and resets to
 * day 1. Each day change recomputes PickedDate at midnight.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for DatePickerControl.xaml
    /// </summary>
    public partial class DatePickerControl : UserControl
    {
        public DateTime PickedDate
        { 
            get { return (DateTime)GetValue(PickedDateProperty); } 
            set { SetValue(PickedDateProperty, value); } 
        }

        public static readonly DependencyProperty PickedDateProperty =
            DependencyProperty.Register("PickedDate", typeof(DateTime), typeof(DatePickerControl));
        
        public DatePickerControl()
        {
            InitializeComponent();
            this.Loaded += DatePickerControl_Loaded;
        }

        private void DatePickerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // MonthNames has 13 entries; dropping the last leaves twelve, so list index i
            // corresponds to month i + 1.
            month_cb.ItemsSource = CultureInfo.CurrentCulture.DateTimeFormat.MonthNames
                .Take(CultureInfo.CurrentCulture.DateTimeFormat.MonthNames.Length -1);
            month_cb.SelectedIndex = DateTime.Now.Month -1;
        }

        private void Month_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when no month is selected, which would give an invalid month.
            if (month_cb.SelectedIndex < 0)
                return;
            // The day count uses the current year, e.g. February in a leap year yields days 1 to
            // 29.
            day_cb.ItemsSource = Enumerable.Range(1, DateTime.DaysInMonth(DateTime.Now.Year, month_cb.SelectedIndex + 1));
            day_cb.SelectedIndex = 0;
            // Day index 0 maps to the 1st, so picking March gives March 1 of this year at 00:00.
            PickedDate = new DateTime(DateTime.Now.Year, month_cb.SelectedIndex + 1, day_cb.SelectedIndex + 1, 0, 0, 0, 0);
        }

        private void Day_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (month_cb.SelectedIndex < 0 || day_cb.SelectedIndex < 0)
                return;
            // The index is turned back into a day number, e.g. index 14 becomes the 15th.
            PickedDate = new DateTime(DateTime.Now.Year, month_cb.SelectedIndex + 1, day_cb.SelectedIndex + 1, 0, 0, 0, 0);
        }
    }
}
