// Stand-in for the Android device's screen and touch: the front activity's visible views as text lines, and input by view id or text (tap, hold, type, submit, pull, swipe, link, back).
using System.Collections.Concurrent;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Text;
using System.Threading;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Accessibility;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Navigation;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Embedding;
using MauiControls = Microsoft.Maui.Controls;

namespace DeviceStandIn
{
	/// <summary>The text screen: one line per visible view that has an id, a text or a tap; input names a line by its id or text (and the nth match).</summary>
	public static class Screen
	{
		/// <summary>A line of the screen: the name it is found by, what it shows, and what a tap on it does.</summary>
		public sealed record Line(string Name, string Text, int Depth, object Target);

		const string Help = "commands: tap NAME [n] | hold NAME [n] | type NAME [n] TEXT (a seek bar: a number) | submit NAME | pull NAME [n] | swipe NAME left|right | link URL | talkback on|off | home | back | wait NAME [seconds] | screen | quit";

		/// <summary>The lines of the front window: the top dialog if one shows, else the front activity.</summary>
		public static List<Line> Lines()
		{
			var lines = new List<Line>();
			Dialog dialog; lock (Dialog.Showing) dialog = Dialog.Showing.LastOrDefault();
			if (dialog != null) Walk(dialog.Window.DecorView, 0, lines);
			else if (Device.Current is { } activity) Walk(activity.Window.DecorView, 0, lines);
			// A snackbar shows at the bottom of the window; a tap on it runs its action and dismisses it.
			if (CommunityToolkit.Maui.Alerts.Snackbar.Shown is { } bar) lines.Add(new("snackbar", $"Snackbar \"{bar.Text}\" [{bar.ActionButtonText}]", 0, (Action)(() => { bar.Action?.Invoke(); bar.Dismiss(); })));
			return lines;
		}

		/// <summary>The screen as text: the front activity, its lines, and what happened since (toasts, opened links and mails, what was spoken or announced).</summary>
		public static string Render()
		{
			var s = new StringBuilder();
			var activity = Device.Current;
			s.Append("==== ").Append(activity?.GetType().Name ?? "(no activity)");
			lock (Dialog.Showing) if (Dialog.Showing.LastOrDefault() is { } d) s.Append(" + dialog ").Append(d.Title);
			s.AppendLine(" ====");
			foreach (var l in Lines()) s.Append(' ', l.Depth * 2).Append(l.Name == "" ? "-" : l.Name).Append("  ").AppendLine(l.Text);
			lock (Toast.Shown) foreach (var t in Toast.Shown.Skip(_seen[0])) s.Append("toast: ").AppendLine(t);
			lock (Essentials.Spoken) foreach (var t in Essentials.Spoken.Skip(_seen[3])) s.Append("spoken: ").AppendLine(t);
			lock (Device.External) foreach (var i in Device.External.Skip(_seen[1])) s.Append("opened outside the app: ").Append(i.Action).Append(' ').AppendLine((i.Data?.ToString() ?? i.GetStringExtra(Android.Content.Intent.ExtraText)) + (i.HasExtra(Android.Content.Intent.ExtraSubject) ? $" subject: {i.GetStringExtra(Android.Content.Intent.ExtraSubject)} body: {i.GetStringExtra(Android.Content.Intent.ExtraText)}" : ""));
			lock (View.Announcements) foreach (var t in View.Announcements.Skip(_seen[2])) s.Append("announced: ").AppendLine(t);
			return s.ToString();
		}

		/// <summary>How many toasts, outside intents, announcements and spoken texts the user has seen (they show until the next input).</summary>
		static readonly int[] _seen = new int[4];
		static void Seen() { lock (Toast.Shown) _seen[0] = Toast.Shown.Count; lock (Device.External) _seen[1] = Device.External.Count; lock (View.Announcements) _seen[2] = View.Announcements.Count; lock (Essentials.Spoken) _seen[3] = Essentials.Spoken.Count; }

		static void Walk(View v, int depth, List<Line> lines)
		{
			if (v.Visibility != ViewStates.Visible) return;
			if (v is NavigationView nav)
			{
				if (v.Parent is DrawerLayout drawer && !drawer.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) return;
				for (var i = 0; i < nav.Menu.Size(); i++)
					if (nav.Menu.GetItem(i) is { IsVisible: true } entry) lines.Add(new(Name(entry.ItemId), Describe(entry), depth, (Action)(() => nav.SelectItem(entry))));
			}
			var name = Name(v.Id);
			var text = Describe(v);
			var listItem = v.Parent is AndroidX.RecyclerView.Widget.RecyclerView list ? $"item {list.IndexOfChild(v) + 1} " : "";
			var shown = listItem != "" || text != "" || v.Clickable || v is EditText || (name != "" && v is not (ViewGroup or TextView) && v.GetType() != typeof(View));
			if (shown) lines.Add(new(name, $"{listItem}{v.GetType().Name} {text}".TrimEnd(), depth, v));
			var d = shown ? depth + 1 : depth;
			if (v is Toolbar toolbar)
			{
				if (toolbar.NavigationIcon != null) lines.Add(new("home", $"navigation {toolbar.NavigationContentDescription}".TrimEnd(), d, "home"));
				for (var i = 0; toolbar.Menu != null && i < toolbar.Menu.Size(); i++)
					if (toolbar.Menu.GetItem(i) is { IsVisible: true } item && item.ActionView?.Visibility is null or ViewStates.Visible) { lines.Add(new(Name(item.ItemId), "menu " + Describe(item), d, item)); if (item.ActionView is ViewGroup actionView) foreach (var c in actionView.Children) Walk(c, d + 1, lines); }
			}
			if (v is MauiViewHost host) { WalkMaui(host.Element, d, lines); return; }
			if (v is not ViewGroup group) return;
			var children = group.Children;
			if (v is ViewPager pager && pager.GetPage(pager.CurrentItem) is AndroidX.Fragment.App.Fragment { View: { } page }) children = new[] { page };
			foreach (var c in children) Walk(c, d, lines);
		}

		static string Name(int id) => id != -1 && AppResources.IdNames.TryGetValue(id, out var n) ? n : "";
		static string Describe(IMenuItem item) => item.TitleFormatted?.ToString() is { Length: > 0 } t ? t : item.ActionView is { } a ? Describe(a) + " " + string.Join(" ", (a as ViewGroup)?.Children.Select(Describe) ?? []) : "";
		static string Describe(View v)
		{
			var parts = new List<string>();
			if (v is EditText edit) parts.Add($"[{edit.Text}]" + (edit.Text == "" && edit.Hint != null ? $" ({edit.Hint})" : ""));
			else if (v is TextView text && text.Text != "") parts.Add($"\"{text.Text}\"");
			if (v is CompoundButton check) parts.Add(check.Checked ? "[on]" : "[off]");
			if (v is Google.Android.Material.TextField.TextInputLayout { Error: { Length: > 0 } error }) parts.Add($"(error: {error})");
			if (v is ImageView image && image.Drawable != null) parts.Add(image.Drawable is BitmapDrawable { Bitmap: { } b } ? $"[image {b.Width}x{b.Height}]" : "[image]");
			if (v is ProgressBar { Indeterminate: false } bar) parts.Add($"[{bar.Progress}/{bar.Max}]");
			if (v is MediaController { Player: { } player }) parts.Add(player.IsPlaying ? "[playing]" : "[paused]");
			if (v is VideoView { VideoUri: { } video } videoView) parts.Add($"[{(videoView.IsPlaying ? "playing" : "paused")} {video}]");
			if (v is ViewPager { Adapter: { } pages } pager) parts.Add($"[page {pager.CurrentItem + 1}/{pages.Count}]");
			// A drop-down shows its entries, the selected one in brackets.
			if (v is Spinner { Adapter: { } entries } spinner) parts.Add(string.Join(" ", Enumerable.Range(0, entries.Count).Select(i => i == spinner.SelectedItemPosition ? $"[{entries.GetItem(i)}]" : $"{entries.GetItem(i)}")));
			// A web view shows its HTML as text: what LoadData gave it, or a local file:// page it loaded.
			if (v is Android.Webkit.WebView web && (web.Data ?? (web.Url is { } u && u.StartsWith("file://") && File.Exists(u[7..]) ? File.ReadAllText(u[7..]) : web.Url)) is { } page) parts.Add("[" + (page == web.Url ? page : string.Join(" ", System.Text.RegularExpressions.Regex.Replace(page, "<(style|script).*?</\\1>|<[^>]*>", " ", System.Text.RegularExpressions.RegexOptions.Singleline).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))) + "]");
			if (v.GetType().GetProperty("Icon")?.GetValue(v) is string { Length: > 0 } icon) parts.Add($"[icon {icon}]");
			if (v.ContentDescription is { Length: > 0 } cd && parts.Count == 0) parts.Add($"({cd})");
			if (v.Selected) parts.Add("*selected*");
			if (!v.Enabled) parts.Add("(disabled)");
			return string.Join(" ", parts).Trim();
		}

		/// <summary>A loaded page as text: its words, each link as its text and then "(link URL)".</summary>
		static string PageText(string html) => System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(html, "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", "$2 (link $1)", System.Text.RegularExpressions.RegexOptions.Singleline), "(<(style|script).*?</\\2>|<[^<>]*>|\\s)+", " ", System.Text.RegularExpressions.RegexOptions.Singleline).Trim();

		/// <summary>A page's audio and video elements: each as its kind and source, playing if it plays by itself (autoplay).</summary>
		static string Media(string html) => string.Concat(System.Text.RegularExpressions.Regex.Matches(html, "<(audio|video)\\b([^>]*)>(.*?)</\\1>", System.Text.RegularExpressions.RegexOptions.Singleline).Select(m => $" [{m.Groups[1].Value} {System.Text.RegularExpressions.Regex.Match(m.Groups[2].Value + m.Groups[3].Value, "src=\"([^\"]*)\"").Groups[1].Value}{(m.Groups[2].Value.Contains("autoplay") ? " playing" : "")}]"));

		/// <summary>An embedded MAUI view: its labels, buttons and entries.</summary>
		static void WalkMaui(MauiControls.Element element, int depth, List<Line> lines)
		{
			if (element is MauiControls.VisualElement { IsVisible: false } or MauiControls.VisualElement { Opacity: 0 }) return;
			var text = element switch { MauiControls.Label l => l.Text ?? l.FormattedText?.ToString(), MauiControls.Button b => b.Text, MauiControls.Entry e => $"[{e.Text}]", MauiControls.WebView { Source: MauiControls.UrlWebViewSource u } w => $"[page {u.Url}{(Microsoft.Maui.Controls.Embedding.EmbeddedHandler.Pages.TryGetValue(w, out var html) ? ": " + PageText(html) : "")}]", MauiControls.WebView { Source: MauiControls.HtmlWebViewSource h } => $"[page {System.Text.RegularExpressions.Regex.Replace(h.Html ?? "", "(<(style|script).*?</\\2>|<[^>]*>|\\s)+", " ", System.Text.RegularExpressions.RegexOptions.Singleline).Trim()}]{Media(h.Html ?? "")}", _ => null };
			if (string.IsNullOrEmpty(text) && element is MauiControls.BindableObject o) text = MauiControls.SemanticProperties.GetDescription(o) ?? MauiControls.AutomationProperties.GetName(o);
			// An icon view or button (the app's own controls) shows its icon's name.
			if (element.GetType().GetProperty("Icon")?.GetValue(element) is string { Length: > 0 } icon) text = $"{text} [icon {icon}]".Trim();
			var taps = element is MauiControls.Button || (element as MauiControls.View)?.GestureRecognizers.OfType<MauiControls.TapGestureRecognizer>().Any() == true;
			var shown = !string.IsNullOrEmpty(text) || taps;
			if (shown) lines.Add(new(element.AutomationId ?? element.StyleId ?? "", $"{element.GetType().Name} {text}".TrimEnd(), depth++, element));
			// An element shown by a renderer (an Android view of the app's) shows that view's lines.
			if (element.Handler is ViewGroup { } rendered and not MauiViewHost) foreach (var c in rendered.Children) Walk(c, depth, lines);
			foreach (var child in ((Microsoft.Maui.IVisualTreeElement)element).GetVisualChildren().OfType<MauiControls.Element>()) WalkMaui(child, depth, lines);
			if (element.GetType().GetProperty("ItemsSource")?.GetValue(element) is System.Collections.IEnumerable items && element.GetType().GetProperty("ItemTemplate")?.GetValue(element) is MauiControls.DataTemplate template)
			{
				var made = _items.GetOrCreateValue(element);
				foreach (var item in element is MauiControls.CarouselView carousel ? items.Cast<object>().Skip(carousel.Position).Take(1).ToList() : items.Cast<object>().ToList())
				{
					if (!made.TryGetValue(item, out var view))
					{
						var t = template is MauiControls.DataTemplateSelector selector ? selector.SelectTemplate(item, element) : template;
						made[item] = view = t.CreateContent() as MauiControls.Element;
						if (view != null) view.BindingContext = item;
						if (view is MauiControls.VisualElement ve) { EmbeddedHandler.Attach(ve, (element as MauiControls.VisualElement)?.Handler?.MauiContext); foreach (var d in ve.GetVisualTreeDescendants().OfType<MauiControls.VisualElement>()) EmbeddedHandler.Attach(d, ve.Handler?.MauiContext); }
					}
					if (view != null) WalkMaui(view, depth, lines);
				}
			}
		}
		/// <summary>The item views made for a MAUI items view, by item (the stand-in's views have no handlers that make them).</summary>
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<MauiControls.Element, Dictionary<object, MauiControls.Element>> _items = new();

		/// <summary>Whether a line is found by the name: its name or text is the given one (a line without a name is also found by its type).</summary>
		static bool Matches(Line l, string name) => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || l.Text.Contains($"\"{name}\"", StringComparison.OrdinalIgnoreCase) || l.Text.EndsWith(" " + name, StringComparison.OrdinalIgnoreCase) || l.Name == "" && (l.Text + " ").StartsWith(name + " ", StringComparison.OrdinalIgnoreCase);

		/// <summary>The nth line (from 1) that the name finds.</summary>
		static Line Find(string name, int nth)
		{
			var all = Lines().Where(l => Matches(l, name)).ToList();
			return nth >= 1 && nth <= all.Count ? all[nth - 1] : throw new NotOnScreenException($"no '{name}' #{nth} on the screen ({all.Count} found)");
		}
		/// <summary>Input that names nothing on the screen (the app's own exceptions are not caught: they end it, as on Android).</summary>
		sealed class NotOnScreenException(string message) : Exception(message);

		/// <summary>A name and a number at its end (the nth match, or a wait's seconds), from the words after a command.</summary>
		static (string Name, double? Number) NameAndNumber(string rest) { var cut = rest.LastIndexOf(' '); return cut > 0 && double.TryParse(rest[(cut + 1)..], out var n) ? (rest[..cut], n) : (rest, null); }

		/// <summary>Runs one input line on the main thread; returns what to tell the user, or null.</summary>
		public static string Input(string line) => Input(line, 1);
		static string Input(string line, int nth)
		{
			var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return null;
			int Nth() => words.Length > 2 && int.TryParse(words[2], out var n) ? n : 1;
			var activity = Device.Current;
			switch (words[0].ToLowerInvariant())
			{
				case "tap" when words.Length > 1: { var (name, n) = NameAndNumber(line.Trim()[3..].Trim()); Tap(Find(name, (int)(n ?? 1)).Target, activity); return null; }
				case "hold" when words.Length > 1: if (Find(words[1], Nth()).Target is View h) for (var v = h; v != null && !v.PerformLongClick(); v = v.Parent as View) { } return null;
				// "type NAME n TEXT" types into the nth match.
				case "type" when nth == 1 && words.Length > 2 && words[2].Split(' ', 2) is [var first, var rest] && int.TryParse(first, out var nthField): return Input($"type {words[1]} {rest}", nthField);
				case "type" when words.Length > 1 && Find(words[1], nth).Target is MauiControls.InputView input: input.Text = words.Length > 2 ? words[2] : ""; return null;
				case "type" when words.Length > 2 && Find(words[1], nth).Target is SeekBar seekBar && int.TryParse(words[2], out var progress): seekBar.Drag(progress); return null;
				case "type" when words.Length > 1: { if (Find(words[1], nth).Target is not TextView t) return "not a text field"; t.RequestFocus(); t.Text = words.Length > 2 ? words[2] : ""; return null; }
				case "submit" when words.Length > 1: { if (Find(words[1], 1).Target is not TextView t) return "not a text field"; t.OnEditorAction(t.ImeOptions is ImeAction.Unspecified or ImeAction.None ? ImeAction.Done : t.ImeOptions); return null; }
				case "pull" when words.Length > 1: for (var v = Find(words[1], Nth()).Target as View; v != null; v = v.Parent as View) if (v is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout { Enabled: true } pulled) { pulled.PerformRefresh(); return null; } return "nothing to pull there";
				case "swipe" when words.Length > 1:
				{
					// A swipe to the left shows the next page of the pager or carousel at or around the named view, to the right the previous one.
					var step = words.Length > 2 && words[2] == "right" ? -1 : 1;
					var target = Find(words[1], 1).Target;
					for (var v = target as View; v != null; v = v.Parent as View)
						if (v is ViewPager pager) { pager.SetCurrentItem(pager.CurrentItem + step, true); return null; }
					// A MAUI carousel moves as its platform view does when swiped: to the next or previous item, if there is one.
					for (var e = target as MauiControls.Element; e != null; e = e.Parent ?? _items.FirstOrDefault(p => p.Value.ContainsValue(e)).Key)
						if (e is MauiControls.CarouselView carousel && carousel.ItemsSource?.Cast<object>().ToList() is { } items)
						{
							var position = carousel.Position + step;
							if (position < 0 || position >= items.Count) return null;
							carousel.Position = position; carousel.CurrentItem = items[position];
							return null;
						}
					return "nothing to swipe there";
				}
				case "link" when words.Length > 1: // the first web view on the screen follows a link to URL, as a tap on such a link does
					switch (Lines().Select(l => l.Target).FirstOrDefault(t => t is Android.Webkit.WebView or MauiControls.WebView))
					{
						case Android.Webkit.WebView web: web.LoadUrl(words[1]); return null;
						case MauiControls.WebView web: if (!((IWebView)web).Navigating(WebNavigationEvent.NewPage, words[1])) web.Source = words[1]; return null;
						default: return "no web view on the screen";
					}
				case "talkback" when words.Length > 1 && words[1] is "on" or "off":
				{
					// The device's screen reader setting: the running app hears of it where it asks again (a new screen, a rebuilt drawer).
					if (words[1] == "on") File.WriteAllText(AccessibilityManager.ScreenReaderSetting, "on"); else File.Delete(AccessibilityManager.ScreenReaderSetting);
					var manager = (AccessibilityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AccessibilityService);
					manager.IsEnabled = manager.IsTouchExplorationEnabled = words[1] == "on";
					return null;
				}
				case "home": Tap("home", activity); return null;
				case "back":
					Dialog dialog; lock (Dialog.Showing) dialog = Dialog.Showing.LastOrDefault();
					if (dialog != null) { if (dialog.Cancelable) dialog.Cancel(); }
					else if (activity?.FindViewById(AppResources.IdNames.FirstOrDefault(p => p.Value == "drawer_layout").Key) is DrawerLayout drawer && drawer.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) drawer.CloseDrawers();
					else activity?.OnBackPressed();
					return null;
				case "screen": return "";
				default: return Help;
			}
		}

		static void Tap(object target, Activity activity)
		{
			switch (target)
			{
				case Action action: action(); break;
				case "home": activity?.OnOptionsItemSelected(new MenuItem(activity, 0, Android.Resource.Id.Home, 0)); break;
				case IMenuItem item: if (item.ActionView is { } av) av.PerformClick(); else activity?.OnOptionsItemSelected(item); break;
				case MauiControls.Element element:
					// The element, or else the first of its descendants, that takes a tap; or else one of them that observes touches itself; or else the nearest of its parents that takes a tap (the touch goes up to a layout's recognizer).
					IEnumerable<MauiControls.Element> Parents() { for (var p = element.Parent; p != null; p = p.Parent) yield return p; }
					static bool TakesTap(MauiControls.Element e) => e is MauiControls.Button || (e as MauiControls.View)?.GestureRecognizers.OfType<MauiControls.TapGestureRecognizer>().Any() == true;
					var own = new[] { element }.Concat(element.GetVisualTreeDescendants().OfType<MauiControls.Element>()).ToList();
					switch (own.FirstOrDefault(TakesTap) ?? own.FirstOrDefault(e => e.GetType().GetMethod("OnTouchEnd", Type.EmptyTypes) != null) ?? Parents().FirstOrDefault(TakesTap))
					{
						case MauiControls.Button button: ((IButton)button).Clicked(); break;
						// A recognizer runs its command and raises Tapped, as MAUI's platform tap does.
						case MauiControls.View mv when TakesTap(mv): foreach (var g in mv.GestureRecognizers.OfType<MauiControls.TapGestureRecognizer>()) typeof(MauiControls.TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(g, System.Reflection.BindingFlags.DoNotWrapExceptions, null, [mv, null], null); break;
						// A view that observes touches itself, as its renderer's platform view passes it the finger's down and up.
						case { } touched: touched.GetType().GetMethod("OnTouchBegan", Type.EmptyTypes)?.Invoke(touched, null); touched.GetType().GetMethod("OnTouchEnd", Type.EmptyTypes).Invoke(touched, null); break;
					}
					break;
				case View view:
					for (var v = view; v != null; v = v.Parent as View) if (v.Enabled && v.PerformClick()) return;
					if (TapThrough(view)) return;
					view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0));
					view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0));
					break;
			}
		}

		/// <summary>A tap that no view takes falls through to the zoomable image beneath it (a page's see-through hotzones): at the view's centre, through its parents' translation and scale.</summary>
		static bool TapThrough(View view)
		{
			var lp = view.LayoutParameters as ViewGroup.MarginLayoutParams;
			float x = (lp?.LeftMargin ?? 0) + Math.Max(lp?.Width ?? 0, 0) / 2f, y = (lp?.TopMargin ?? 0) + Math.Max(lp?.Height ?? 0, 0) / 2f;
			for (var g = view.Parent as ViewGroup; g != null; g = g.Parent as ViewGroup)
			{
				if (g.Children.OfType<XamarinAndroidPhotoViewer.PhotoView>().FirstOrDefault(p => p.Visibility == ViewStates.Visible) is { } photo) { photo.PerformSingleTap(x, y); return true; }
				(x, y) = (g.TranslationX + x * g.ScaleX, g.TranslationY + y * g.ScaleY);
			}
			return false;
		}

		/// <summary>Runs the main loop with the screen and input until quit, the end of input or no activity is left: prints the screen when it has changed and held still for a moment, and takes the next input line once the screen holds still (or, after "wait NAME", once NAME shows).</summary>
		public static void Run(TextReader input, TextWriter output, bool echo = true)
		{
			var commands = new BlockingCollection<string>();
			new Thread(() => { string l; while ((l = input.ReadLine()) != null) commands.Add(l); commands.CompleteAdding(); }) { IsBackground = true }.Start();
			string shown = null, last = null; var still = Stopwatch.StartNew();
			(string Name, Stopwatch Since, double Seconds)? waiting = null;
			Device.Pump();
			while (Device.Current != null)
			{
				Device.Pump();
				var screen = Render();
				if (screen != last) { last = screen; still.Restart(); }
				if (screen != shown && still.ElapsedMilliseconds > 300) { output.Write(screen); output.Flush(); shown = screen; }
				if (waiting is { } w)
				{
					if (Lines().Any(l => Matches(l, w.Name))) { if (screen != shown) { Thread.Sleep(20); continue; } waiting = null; }
					else if (w.Since.Elapsed.TotalSeconds > w.Seconds) { output.WriteLine($"'{w.Name}' did not show in {w.Seconds} s"); waiting = null; }
					else { Thread.Sleep(20); continue; }
				}
				if (still.ElapsedMilliseconds < 500 || screen != shown) { Thread.Sleep(20); continue; }
				if (!commands.TryTake(out var command, 20)) { if (commands.IsCompleted) break; continue; }
				if (echo) output.WriteLine("> " + command);
				Seen();
				var words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.FirstOrDefault() is "quit" or "exit") break;
				if (words.FirstOrDefault() == "wait" && words.Length > 1) { var (name, seconds) = NameAndNumber(command.Trim()[4..].Trim()); waiting = (name, Stopwatch.StartNew(), seconds ?? 30); continue; }
				try { if (Input(command) is { } reply) { if (reply == "") shown = null; else output.WriteLine(reply); } }
				catch (NotOnScreenException e) { output.WriteLine(e.Message); }
				still.Restart();
			}
		}
	}
}
