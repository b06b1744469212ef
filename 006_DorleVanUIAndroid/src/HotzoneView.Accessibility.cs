using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.UI.Android
{
	public partial class HotzoneView
	{
		/// <summary>
		/// "Text hotzone" for a text widget, "Hotzone" for any other, followed by the widget's
		/// description when it has one.
		/// </summary>
		private static string GetAccessibilityLabel(Widget widget)
		{
			var label = widget.Type == Widget.TypeText ? Translations.acc_label_text_hotzone : Translations.acc_label_hotzone;
			return string.IsNullOrEmpty(widget.Description) ? label : $"{label}, {widget.Description}";
		}
	}
}
