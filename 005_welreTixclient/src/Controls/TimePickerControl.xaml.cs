using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace welreTix.client.Controls
{
	public partial class TimePickerControl : UserControl
	{
		public TimeSpan PickedTime
		{
			get { return (TimeSpan)GetValue(PickedTimeProperty); }
			set { SetValue(PickedTimeProperty, value); }
		}

		public static readonly DependencyProperty PickedTimeProperty =
			DependencyProperty.Register(
				"PickedTime",
				typeof(TimeSpan),
				typeof(TimePickerControl));


		public TimePickerControl()
		{
			InitializeComponent();
			this.Loaded += TimePickerControl_Loaded;
		}

		/// <summary>
		/// Handlers are attached on Loaded, after the combo boxes exist. SetActualTime then sets
		/// the initial selection.
		/// </summary>
		private void TimePickerControl_Loaded(object sender, RoutedEventArgs e)
		{
			hour_cb.SelectionChanged += Combobox_SelectionChanged;
			minutes_cb.SelectionChanged += Combobox_SelectionChanged;

			SetActualTime();
		}

		/// <summary>
		/// Sets the control to the current hour
		/// </summary>
		public void SetActualTime()
		{
			// The hour is used directly as the index, so the hour list must hold items 0 to 23 in
			// order.
			hour_cb.SelectedIndex = DateTime.Now.Hour;
			minutes_cb.SelectedIndex = 0;
			// Set directly as well, so PickedTime starts at the whole current hour, e.g. 14:00.
			PickedTime = new TimeSpan(DateTime.Now.Hour, 0,0);
		}
		public void SetCustomTime(DateTime customTime)
		{
			hour_cb.SelectedIndex = customTime.ToLocalTime().Hour;
			minutes_cb.SelectedIndex = customTime.ToLocalTime().Minute/5;
		}

		private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SetTimeSpanFromPickers();
		}

		/// <summary>
		/// Gets the current time from the comboboxes and sets the public
		/// TimeSpan property
		/// </summary>
		private void SetTimeSpanFromPickers()
		{
			// only continue if the user has chosen both an hour and a minutes value
			if (hour_cb.SelectedItem != null && minutes_cb.SelectedItem != null)
			{
				// Each selected item must be a ComboBoxItem whose content converts to a whole
				// number. Otherwise the conversion or the dereference fails.
				var hourValue = Convert.ToInt32((hour_cb.SelectedItem as ComboBoxItem)!.Content);
				var minuteValue = Convert.ToInt32((minutes_cb.SelectedItem as ComboBoxItem)!.Content);

				// An hour above 23 or a minute above 59 would roll over into days or hours in the
				// TimeSpan.
				PickedTime = new TimeSpan(hourValue, minuteValue, 0);
			}
		}
	}
}
