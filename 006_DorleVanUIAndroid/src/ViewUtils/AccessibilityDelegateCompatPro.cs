/*
 * Gives a view custom spoken labels for its click and long-click actions, so accessibility
 * services announce the supplied hints. Each hint is attached only when it is neither null nor
 * empty.
 */
using Android.Views;
using AndroidX.Core.View;
using AndroidX.Core.View.Accessibility;

namespace DorleVan.UI.Android.ViewUtils
{
  public sealed class AccessibilityDelegateCompatPro : AccessibilityDelegateCompat
  {
    private readonly string _clickHint;
    private readonly string _longClickHint;

    public AccessibilityDelegateCompatPro(string clickHint, string longClickHint)
    {
      _clickHint = clickHint;
      _longClickHint = longClickHint;
    }

    public override void OnInitializeAccessibilityNodeInfo(View host,
                                                           AccessibilityNodeInfoCompat info)
    {
      // The base call fills in the node's standard properties first. The labelled actions are then
      // added on top, using the standard click and long-click action ids.
      base.OnInitializeAccessibilityNodeInfo(host, info);
      if (!string.IsNullOrEmpty(_clickHint))
      {
        info.AddAction(
          new AccessibilityNodeInfoCompat.AccessibilityActionCompat(AccessibilityNodeInfoCompat.ActionClick,
                                                                    _clickHint));
      }

      if (!string.IsNullOrEmpty(_longClickHint))
      {
        info.AddAction(
          new AccessibilityNodeInfoCompat.AccessibilityActionCompat(
            AccessibilityNodeInfoCompat.ActionLongClick, _longClickHint));
      }
    }
  }
}
