/*
 * Gives a view's click and long-click gestures custom spoken labels for accessibility services.
 * The two hints are fixed when the delegate is constructed and are added to the node each time its
 * accessibility info is initialized.
 */
using System;
using Android.Views;
using AndroidX.Core.View;
using AndroidX.Core.View.Accessibility;
using AndroidXAccessibilityNodeInfo = AndroidX.Core.View.Accessibility.AccessibilityNodeInfoCompat;

namespace DorleVan.UI.Droid.ViewUtils
{
	public sealed class AccessibilityDelegateCompatPro : AccessibilityDelegateCompat
	{
		readonly string _clickHint;
		readonly string _longClickHint;

		public AccessibilityDelegateCompatPro(string clickHint, string longClickHint)
		{
			_clickHint = clickHint;
			_longClickHint = longClickHint;
		}

		public override void OnInitializeAccessibilityNodeInfo(View host, AccessibilityNodeInfoCompat info)
		{
			// The base call fills in the default node info first, and the labeled actions are
			// added on top of it.
			base.OnInitializeAccessibilityNodeInfo(host, info);

			// A null or empty hint skips its action, so either gesture can be left unlabeled.
			if (!string.IsNullOrEmpty(_clickHint))
			{
				info.AddAction(new AndroidXAccessibilityNodeInfo.AccessibilityActionCompat(
					(int)global::Android.Views.Accessibility.Action.Click, _clickHint));
			}
			if (!string.IsNullOrEmpty(_longClickHint))
			{
				info.AddAction(new AndroidXAccessibilityNodeInfo.AccessibilityActionCompat(
					(int)global::Android.Views.Accessibility.Action.LongClick, _longClickHint));
			}
		}
	}
}
