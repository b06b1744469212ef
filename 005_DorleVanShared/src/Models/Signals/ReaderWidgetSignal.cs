/*
 * Holds either a widget or an exception, and outside code can only build error signals, through
 * AsError.
 */
using DorleVan.Shared.Models.Editions.Widgets;

namespace DorleVan.Shared.Models.Signals;

public record ReaderWidgetSignal
{
    public static ReaderWidgetSignal AsError(Exception error) => new(error);
    
    protected ReaderWidgetSignal(Widget widget) => 
        Widget = widget;

    protected ReaderWidgetSignal(Exception error) => 
        Error = error;

    /// <summary>
    /// Each constructor sets just one property, so this is null on error signals.
    /// </summary>
    public Widget? Widget { get; }
    public Exception? Error { get; }
}
