/*
 * Holds display settings: a header-icon flag, an icon string, colour values, two names and a
 * ticket background colour. Every field is a string except HeaderIcon.
 */
namespace welreTix.client.ServiceModels
{
	public class CustomizingInfo
	{
		public bool HeaderIcon { get; set; }

		public string IconBase64 { get; set; }

		public string MainFontColor { get; set; }

		public string SecondFontColor { get; set; }

		public string MainContrastColor { get; set; }

		public string MainBackgroundColor { get; set; }

		public string MainHighlightColor { get; set; }

		public string MainName { get; set; }

		public string SecondName { get; set; }

		public string TicketBackgroundColor { get; set; }
	}
}
