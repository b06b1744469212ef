/*
 * Pairs a web view URL source with a sequence of name/value header tuples that callers set once at
 * initialization.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace DorleVan.Shared.Utils;

public class CustomHeaderWebViewSource : UrlWebViewSource
{
    public IEnumerable<(string, string)> Headers { get; init; }
}
