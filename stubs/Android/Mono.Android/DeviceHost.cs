// Stand-in for the phone: the device program. It launches the app's MainLauncher activity as Android does,
// runs the UI thread, prints the current screen as text and takes the user's actions, one a line.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Threading;
using Android.App;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Device
{
    public static class DeviceHost
    {
        internal static Thread UiThread;
        static Page keyboardPage;
        // The soft keyboard shows while the screen the user typed on is on top.
        internal static bool KeyboardShown { get => keyboardPage != null && keyboardPage == TopPage(true); set => keyboardPage = value ? TopPage(true) : null; }
        static UiContext ui;
        static readonly List<Activity> activities = new List<Activity>();
        static Application app;
        static object dialog;
        static Page shown;
        static TextWriter output;
        static Dictionary<object, string> names;

        internal static void Post(Action action) => ui.Post(_ => action(), null);
        /// <summary>
        /// Only OnCreate runs, always with a null bundle; the OnStart and OnResume calls Android
        /// makes after it never happen here.
        /// </summary>
        internal static void Launch(Type type)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activities.Add(activity);
            activity.Create();
        }
        internal static void Finish(Activity activity) => activities.Remove(activity);
        internal static void FinishAll() => activities.Clear();

        internal static void Load(Application application)
        {
            app = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(application, Page.AlertSignalName, (_, a) => dialog = a);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(application, Page.ActionSheetSignalName, (_, a) => dialog = a);
            Post(application.SendStart);
        }

        public static int Run(string[] args, TextReader input, TextWriter output)
        {
            var i = Array.IndexOf(args, "--data");
            var data = Path.GetFullPath(i >= 0 && i + 1 < args.Length ? args[i + 1] : "device-data");
            Directory.CreateDirectory(Path.Combine(data, "Documents")); // the app's personal folder: HOME/Documents
            Environment.SetEnvironmentVariable("HOME", data);
            DeviceState.Storage = data;
            DeviceHost.output = output;
            DeviceState.Open = uri => output.WriteLine("OPEN " + uri);
            UiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(ui = new UiContext());
            try
            {
                Guard(() => Launch(FindLauncher()));
                Settle();
                string line;
                if (activities.Count > 0) Print();
                // Nothing runs between commands: posted work and async continuations on the UI
                // context run only inside Settle or a wait command, whereas a phone keeps its UI
                // thread running while the user is idle.
                while (activities.Count > 0 && (line = input.ReadLine()) != null)
                {
                    if ((line = line.Trim()) == "") continue;
                    output.WriteLine("> " + line);
                    if (line == "quit") break;
                    try { Do(line); }
                    catch (DeviceError e) { output.WriteLine("ERROR " + e.Message); }
                    Settle();
                    if (activities.Count > 0) Print();
                }
                if (activities.Count == 0) output.WriteLine("APP CLOSED");
                app?.SendSleep(); // the app leaves the screen: it saves its properties
                Settle();
                return 0;
            }
            catch (AppCrash e)
            {
                output.WriteLine("CRASH " + e.InnerException);
                return 1;
            }
        }

        // The app's assemblies are those built against Android; the launcher is the MainLauncher activity.
        static Type FindLauncher()
        {
            Type launcher = null;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    using var pe = new PEReader(File.OpenRead(file));
                    var md = pe.GetMetadataReader();
                    if (!md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == "Mono.Android")) continue;
                }
                catch (InvalidOperationException) { continue; }
                catch (BadImageFormatException) { continue; }
                var types = Assembly.LoadFrom(file).GetTypes();
                launcher ??= types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            }
            return launcher ?? throw new InvalidOperationException("no activity with MainLauncher = true");
        }

        // Lets the app finish what the last action started: the UI queue empty and no async operation
        // pending, or a dialog open, or nothing new for a while (a popup waiting for the user, or 5 s); at most 30 s.
        static void Settle()
        {
            var total = Stopwatch.StartNew();
            var idle = Stopwatch.StartNew();
            while (total.ElapsedMilliseconds < 30000)
            {
                if (ui.RunOne(20) || Appear()) { idle.Restart(); continue; }
                if (dialog != null || idle.ElapsedMilliseconds > (ui.Ops == 0 ? 100 : Popups().Count > 0 ? 300 : 5000)) return;
            }
        }

        static void Pump(int ms)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms) if (!ui.RunOne(Math.Max(1, ms - (int)sw.ElapsedMilliseconds))) Appear();
        }

        // Appearing/Disappearing when the page on top (popups aside) changes, as the platform sends them.
        static bool Appear()
        {
            // A page on screen has its platform view: its dialogs show at once.
            if (app?.MainPage != null) foreach (var p in Pages(app.MainPage).Concat(app.MainPage.Navigation.ModalStack.SelectMany(Pages)).Concat(Popups())) p.IsPlatformEnabled = true;
            var top = app == null ? null : TopPage(false);
            if (top == shown) return false;
            var old = shown;
            shown = top;
            Guard(() => { old?.SendDisappearing(); top?.SendAppearing(); });
            return true;
        }

        static IEnumerable<Page> Pages(Page page) => new[] { page }.Concat(page is FlyoutPage f ? Pages(f.Flyout).Concat(Pages(f.Detail))
            : page is NavigationPage n ? n.Navigation.NavigationStack.SelectMany(Pages) : page is MultiPage<Page> m ? m.Children.SelectMany(Pages) : new Page[0]);

        static void Guard(Action action)
        {
            try { action(); }
            catch (DeviceError) { throw; }
            catch (TargetInvocationException e) { throw new AppCrash(e.InnerException); }
            catch (Exception e) { throw new AppCrash(e); }
        }

        static IList<Page> Popups()
        {
            var nav = Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup")?.GetProperty("Instance")?.GetValue(null);
            return nav == null ? new List<Page>() : ((IEnumerable)Member(nav, "PopupStack")).Cast<Page>().ToList();
        }

        static Page TopPage(bool popups)
        {
            if (popups && Popups().LastOrDefault() is Page popup) return popup;
            var page = app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (true)
            {
                if (page is FlyoutPage flyout) page = flyout.Detail;
                else if (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
                else return page;
            }
        }

        // ---- printing ----

        static void Print()
        {
            var page = TopPage(true);
            if (page == null) { output.WriteLine("SCREEN (none)"); return; }
            Names(page);
            var popup = Popups().Contains(page);
            output.WriteLine($"{(popup ? "POPUP" : "SCREEN")} {page.GetType().Name}{Attr("title", page.Title)}{(page.IsEnabled ? "" : " disabled")}");
            Walk(page, "  ");
            for (Element e = page; e != null && !popup; e = e.Parent)
            {
                if (e is Page p) foreach (var item in p.ToolbarItems) output.WriteLine($"  Toolbar{Attr("text", item.Text)}{(item.IsEnabled ? "" : " disabled")}");
                if (e is FlyoutPage flyout) foreach (var row in Rows(flyout.Flyout)) output.WriteLine($"  Menu{Attr("text", row.Text)}");
                if (e is MultiPage<Page> tabs) foreach (var tab in tabs.Children) output.WriteLine($"  Tab{Attr("title", tab.Title)}{(tab == tabs.CurrentPage ? " current" : "")}");
            }
            if (KeyboardShown) output.WriteLine("  KEYBOARD");
            if (dialog is AlertArguments alert)
                output.WriteLine($"ALERT{Attr("title", alert.Title)}{Attr("message", alert.Message)}{Attr("buttons", string.Join("|", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)))}");
            if (dialog is ActionSheetArguments sheet)
                output.WriteLine($"ACTIONSHEET{Attr("title", sheet.Title)}{Attr("buttons", string.Join("|", SheetButtons(sheet)))}");
            output.WriteLine();
            output.Flush();
        }

        static IEnumerable<string> SheetButtons(ActionSheetArguments s) => new[] { s.Destruction }.Concat(s.Buttons ?? new string[0]).Append(s.Cancel).Where(b => b != null);

        static void Walk(Element element, string indent)
        {
            foreach (var e in Children(element))
            {
                if (!IsShown(e)) continue;
                var rows = Rows(e);
                if (Shows(e)) output.WriteLine(indent + Describe(e));
                if (rows != null) foreach (var row in rows) output.WriteLine((row.Group == null ? "" : $"{indent}  GROUP{Attr("", row.Group)}\n") + $"{indent}  #{row.Index}{Attr("", row.Text)}");
                else Walk(e, indent);
            }
        }

        static IEnumerable<Element> Children(Element e)
        {
            if (NameScope.GetNameScope(e) is NameScope scope)
                foreach (var pair in (Dictionary<string, object>)typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scope))
                    names.TryAdd(pair.Value, pair.Key);
            return ((IElementController)e).LogicalChildren;
        }

        static bool Shows(Element e) => e is View v && (Tappable(v) != null && Tappable(v) == v || HasMethod(v, "DeviceTap") || Rows(v) != null
            || v switch
            {
                Layout _ => v.GetType().Assembly != typeof(View).Assembly && Text(v) != null,
                _ when Prop(v, "Source") is ImageSource => names.ContainsKey(v),
                BoxView _ => false,
                ActivityIndicator a => a.IsRunning,
                Label l => names.ContainsKey(l) || !string.IsNullOrEmpty(Text(l)),
                _ => true
            });

        static string Describe(Element e)
        {
            var s = e.GetType().Name + (names.TryGetValue(e, out var name) ? " " + name : "");
            var text = Text(e);
            if (e is Entry entry && entry.IsPassword && text != null) text = new string('•', text.Length);
            s += Attr("text", text) + Attr("title", Prop(e, "Title") as string) + Attr("placeholder", Prop(e, "Placeholder") as string);
            if (Prop(e, "IsChecked") is bool isChecked) s += " checked=" + (isChecked ? "true" : "false");
            if (Prop(e, "IsToggled") is bool toggled) s += " toggled=" + (toggled ? "true" : "false");
            if (e is Picker picker)
                s += Attr("selected", picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : null) + Attr("choices", string.Join("|", picker.Items));
            else if (e is not ListView && Prop(e, "SelectedItem") is object selected) s += Attr("selected", selected.ToString());
            if (Prop(e, "Value") is object value) s += Attr("value", Convert.ToString(value, CultureInfo.InvariantCulture));
            if (e is DatePicker date) s += " date=" + date.Date.ToString("yyyy-MM-dd");
            if (e is TimePicker time) s += " time=" + time.Time.ToString(@"hh\:mm");
            if (Prop(e, "Source") is ImageSource source) s += Attr("source", source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri.ToString() : source.GetType().Name);
            if (Prop(e, "DeviceChoices") is IEnumerable<string> choices) s += Attr("choices", string.Join("|", choices));
            if (e is VisualElement v && !v.IsEnabled) s += " disabled";
            if (e is View view && Tappable(view) == view) s += " tap";
            if (e is VisualElement faded && faded.Opacity < 1) s += " opacity=" + faded.Opacity.ToString(CultureInfo.InvariantCulture);
            return s;
        }

        static string Attr(string key, string value) => value == null ? "" : $" {(key == "" ? "" : key + "=")}\"{value.Replace("\n", "\\n")}\"";

        static string Text(Element e) => e is Label l && l.Text == null ? l.FormattedText?.ToString() : Prop(e, "Text") as string;

        static string RowText(Element e)
        {
            var parts = new List<string>();
            void Add(Element x)
            {
                if (x is VisualElement v && !v.IsVisible) return;
                if (!string.IsNullOrEmpty(Text(x))) parts.Add(Text(x));
                if (Prop(x, "IsChecked") is bool c) parts.Add(c ? "[x]" : "[ ]");
                foreach (var child in Children(x)) Add(child);
            }
            Add(e);
            return string.Join(" | ", parts);
        }

        class Row { public int Index; public string Text; public List<Element> Views; public Action Tap; public string Group; }

        // The rows of a list on screen: a ListView's cells, a stand-in list's row views, or the lists of a page.
        static List<Row> Rows(Element e)
        {
            var rows = new List<Row>();
            if (e is ListView list)
            {
                var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                var groups = list.IsGroupingEnabled ? Enumerable.Range(0, items.Count).Select(g => (g, items.GetGroup(g))).ToList() : new List<(int, ITemplatedItemsList<Cell>)> { (-1, items) };
                foreach (var (g, group) in groups)
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (cell, index) = (group[i], i);
                        rows.Add(new Row
                        {
                            Index = rows.Count, Views = new List<Element> { cell }, Group = g >= 0 && i == 0 && group.HeaderContent is ViewCell head ? RowText(head.View) : null,
                            Text = cell is TextCell t ? string.Join(" | ", new[] { t.Text, t.Detail }.Where(x => !string.IsNullOrEmpty(x))) : RowText(cell is ViewCell vc ? vc.View : cell),
                            Tap = () => { if (g < 0) list.NotifyRowTapped(index, cell); else list.NotifyRowTapped(g, index, cell); }
                        });
                    }
                return rows;
            }
            if (HasMethod(e, "DeviceTapRow"))
            {
                // A stand-in list's row views: what a one-child view holds, the views of one item making one row.
                var holder = e;
                while ((holder is ContentView || holder is ScrollView) && Children(holder).FirstOrDefault() is Element content) holder = content;
                foreach (var view in Children(holder).Where(IsShown))
                {
                    if (rows.LastOrDefault() is Row last && view.BindingContext != null && view.BindingContext == last.Views[0].BindingContext) { last.Views.Add(view); last.Text += " | " + RowText(view); continue; }
                    var index = rows.Count;
                    rows.Add(new Row { Index = index, Views = new List<Element> { view }, Text = RowText(view), Tap = () => Call(e, "DeviceTapRow", index) });
                }
                return rows;
            }
            if (e is Page page)
            {
                foreach (var child in Descendants(page)) if (Rows(child) is List<Row> found) rows.AddRange(found);
                return rows;
            }
            return null;
        }

        static bool IsShown(Element e) => !(e is VisualElement v) || v.IsVisible && !(v.Parent is Grid g
            && (Zero(g.RowDefinitions.Select(r => r.Height), Grid.GetRow(v), Grid.GetRowSpan(v)) || Zero(g.ColumnDefinitions.Select(c => c.Width), Grid.GetColumn(v), Grid.GetColumnSpan(v))));

        // A view whose grid rows (or columns) all have the absolute size 0 takes no room on screen.
        static bool Zero(IEnumerable<GridLength> sizes, int at, int span) => sizes.Skip(at).Take(span).ToList() is var s && s.Count > 0 && s.All(l => l.IsAbsolute && l.Value == 0);

        static IEnumerable<Element> Descendants(Element e)
        {
            foreach (var child in Children(e).Where(IsShown))
            {
                yield return child;
                if (child is ListView || HasMethod(child, "DeviceTapRow")) continue;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        // ---- actions ----

        static void Do(string line)
        {
            var parts = line.Split(' ', 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string Word(int i) => i < words.Length ? words[i] : throw new DeviceError("missing argument: " + line);
            string After() => rest.Substring(Word(0).Length).TrimStart();
            double Number(int i) => double.TryParse(Word(i), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : throw new DeviceError("not a number: " + words[i]);
            switch (parts[0])
            {
                case "tap": Guard(() => Tap(rest)); break;
                case "type": Guard(() =>
                {
                    // The name is the shortest run of first words that finds a control (a label's text may hold spaces).
                    var key = Enumerable.Range(1, words.Length).Select(n => string.Join(" ", words.Take(n))).FirstOrDefault(k => TryFind(k) != null) ?? Word(0);
                    TypeText(key, rest.Substring(key.Length).TrimStart());
                }); break;
                case "pick": Guard(() => Pick(Word(0), After())); break;
                case "check": Guard(() => Check(rest)); break;
                case "swipe":
                    var swipeList = Find(Word(0));
                    if (!HasMethod(swipeList, "DeviceSwipeRow")) throw new DeviceError(words[0] + " cannot be swiped");
                    var row = (int)Number(1);
                    if (row < 0 || row >= Rows(swipeList).Count) throw new DeviceError($"{words[0]} has no row {row}");
                    Guard(() => Call(swipeList, "DeviceSwipeRow", row));
                    break;
                case "answer": Guard(() => Answer(rest)); break;
                case "back": Guard(Back); break;
                case "network": DeviceState.NetworkOn = rest == "on"; break;
                case "gps":
                    DeviceState.Latitude = rest == "off" ? null : Number(0);
                    DeviceState.Longitude = rest == "off" ? null : Number(1);
                    break;
                case "camera": DeviceState.NextPhoto = Word(0) == "cancel" ? null : Path.GetFullPath(rest); break;
                case "gallery": DeviceState.GalleryFile = Path.GetFullPath(Word(0) == null ? null : rest); break;
                case "scan": Guard(() => DeviceState.Scan(rest)); break;
                case "calendar":
                    // A new name adds a calendar; a known one is opened: its events are printed.
                    if (DeviceState.Calendars.FirstOrDefault(c => c.Name == rest) is DeviceCalendar open)
                        foreach (var ev in open.Events) output.WriteLine($"EVENT {open.Name} {ev.Start:yyyy-MM-dd HH:mm}-{ev.End:HH:mm}{Attr("", ev.Name)}{Attr("at", ev.Location)}");
                    else DeviceState.Calendars.Add(new DeviceCalendar { Id = (DeviceState.Calendars.Count + 1).ToString(), Name = rest });
                    break;
                case "wait": Pump((int)Number(0)); break;
                default: throw new DeviceError("unknown command: " + line);
            }
        }

        static void Tap(string key)
        {
            var n = key.LastIndexOf(' ');
            if (n > 0 && int.TryParse(key.Substring(n + 1), out var index) && TryFind(key.Substring(0, n)) is Element list && Rows(list) is List<Row> rows)
            {
                if (index < 0 || index >= rows.Count) throw new DeviceError($"{key.Substring(0, n)} has no row {index}");
                Enabled(list, key);
                rows[index].Tap();
                return;
            }
            var page = TopPage(true);
            var target = TryFind(key);
            if (target == null)
            {
                for (Element e = page; e != null; e = e.Parent)
                {
                    if (e is Page p && p.ToolbarItems.FirstOrDefault(t => t.Text == key) is ToolbarItem item) { Enabled(item, key); ((IMenuItemController)item).Activate(); return; }
                    if (e is FlyoutPage flyout && Rows(flyout.Flyout).FirstOrDefault(r => r.Text == key) is Row menu) { menu.Tap(); return; }
                    if (e is MultiPage<Page> tabs && tabs.Children.FirstOrDefault(t => t.Title == key) is Page tab) { tabs.CurrentPage = tab; return; }
                }
                throw new DeviceError("no control " + key);
            }
            Enabled(target, key);
            // A tap reaches the control directly. Buttons get Clicked without the Pressed and
            // Released events a touch also raises on a phone. Every TapGestureRecognizer on the
            // tappable view fires once, whatever its NumberOfTapsRequired.
            if (HasMethod(target, "DeviceTap")) Call(target, "DeviceTap");
            else if (target is Button button) button.SendClicked();
            else if (target is ImageButton imageButton) imageButton.SendClicked();
            else if (Prop(target, "IsChecked") is bool || target is Switch) Check(key);
            else if (target is View view && Tappable(view) is View tappable)
                foreach (var g in tappable.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(tappable);
            else if (Rows(page).FirstOrDefault(r => r.Views.Any(v => Contains(v, target))) is Row row) row.Tap();
            else throw new DeviceError("nothing to tap on " + key);
        }

        /// <summary>
        /// Typing replaces the field's whole text in one assignment and then at once raises
        /// Completed (the search button for a search bar). TextChanged therefore fires once with
        /// the full string, whereas a phone's keyboard changes the text key by key, each change
        /// raising TextChanged.
        /// </summary>
        static void TypeText(string key, string text)
        {
            var target = Find(key);
            // A field without a name is typed into through the label before it.
            if (target is Label) target = Descendants(TopPage(true)).SkipWhile(e => e != target).OfType<InputView>().FirstOrDefault() ?? target;
            Enabled(target, key);
            KeyboardShown = true;
            if (HasMethod(target, "DeviceType")) Call(target, "DeviceType", text);
            else if (target is Entry entry) { entry.Text = text; entry.SendCompleted(); }
            else if (target is Editor editor) { editor.Text = text; editor.SendCompleted(); }
            else if (target is SearchBar search) { search.Text = text; search.OnSearchButtonPressed(); }
            else throw new DeviceError(key + " takes no text");
        }

        /// <summary>
        /// The value is set directly and no picker dialog opens, so the app sees only the change of
        /// Date, Time or SelectedIndex, not the dialog a phone shows first.
        /// </summary>
        static void Pick(string key, string choice)
        {
            var target = Find(key);
            Enabled(target, key);
            int Index(IList<string> choices) =>
                choices.IndexOf(choice) is var i && i >= 0 ? i : int.TryParse(choice, out var n) && n >= 0 && n < choices.Count ? n : throw new DeviceError($"{key} has no choice {choice}");
            if (target is DatePicker date)
                date.Date = DateTime.TryParseExact(choice, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : throw new DeviceError("not a date (yyyy-MM-dd): " + choice);
            else if (target is TimePicker time)
                time.Time = TimeSpan.TryParseExact(choice, @"hh\:mm", CultureInfo.InvariantCulture, out var t) ? t : throw new DeviceError("not a time (HH:mm): " + choice);
            else if (target is Picker picker) picker.SelectedIndex = Index(picker.Items);
            else if (Prop(target, "DeviceChoices") is IEnumerable<string> choices) Call(target, "DevicePick", Index(choices.ToList()));
            else throw new DeviceError(key + " is not a picker");
        }

        static void Check(string key)
        {
            var target = Find(key);
            Enabled(target, key);
            if (HasMethod(target, "DeviceCheck")) Call(target, "DeviceCheck");
            else if (target is CheckBox box) box.IsChecked = !box.IsChecked;
            else if (target is Switch toggle) toggle.IsToggled = !toggle.IsToggled;
            else if (target is RadioButton radio) radio.IsChecked = true;
            else throw new DeviceError(key + " cannot be checked");
        }

        static void Answer(string button)
        {
            // The dialog closes before its result runs on: the app's next dialog may open within SetResult.
            var open = dialog;
            if (open is AlertArguments alert && (button == alert.Accept || button == alert.Cancel)) { dialog = null; alert.SetResult(button == alert.Accept); }
            else if (open is ActionSheetArguments sheet && SheetButtons(sheet).Contains(button)) { dialog = null; sheet.SetResult(button); }
            else throw new DeviceError(open == null ? "no dialog is open" : "the dialog has no button " + button);
        }

        // The hardware back button: a dialog is cancelled; else the top popup or page is asked, then removed.
        static void Back()
        {
            var open = dialog;
            dialog = null;
            if (open is AlertArguments alert) alert.SetResult(false);
            else if (open is ActionSheetArguments sheet) sheet.SetResult(sheet.Cancel);
            else if (Popups().LastOrDefault() is Page popup) Call(popup, "DeviceBack"); // removes that popup unless it is gone
            else if (app.MainPage.Navigation.ModalStack.LastOrDefault() is Page modal)
            {
                if (!modal.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
            }
            else if (!app.MainPage.SendBackButtonPressed() && activities.Count > 0) activities.Last().Finish();
        }

        // ---- lookups ----

        static Element TryFind(string key)
        {
            var page = TopPage(true);
            Names(page);
            var all = Descendants(page).Concat(Rows(page).SelectMany(r => r.Views.SelectMany(v => new[] { v }.Concat(Descendants(v))))).ToList();
            return all.FirstOrDefault(e => names.TryGetValue(e, out var n) && n == key) ?? all.FirstOrDefault(e => Text(e) == key)
                ?? all.FirstOrDefault(e => Prop(e, "Source") is FileImageSource f && f.File == key)
                ?? all.Where(e => Is(e, key.Split('#')[0])).ElementAtOrDefault(key.Split('#') is var k && k.Length == 2 && int.TryParse(k[1], out var i) ? i : 0);
        }

        // KEY#N: the Nth (from 0) shown control whose name, text, image file, placeholder or type is KEY.
        static bool Is(Element e, string key) => names.TryGetValue(e, out var n) && n == key || Text(e) == key
            || Prop(e, "Source") is FileImageSource f && f.File == key || Prop(e, "Placeholder") as string == key || e.GetType().Name == key;

        // Names are the page's fields and the x:Names of its name scopes (gathered while walking).
        static void Names(Page page)
        {
            names = new Dictionary<object, string>();
            for (var t = page.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is Element e) names.TryAdd(e, f.Name);
        }

        static Element Find(string key) => TryFind(key) ?? throw new DeviceError("no control " + key);

        static void Enabled(Element e, string key)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsEnabled || e is MenuItem m && !m.IsEnabled) throw new DeviceError(key + " is disabled");
        }

        static View Tappable(View v)
        {
            for (Element e = v; e is View view; e = e.Parent)
                if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return view;
            return null;
        }

        static bool Contains(Element outer, Element e)
        {
            for (; e != null; e = e.Parent) if (e == outer) return true;
            return false;
        }

        static object Prop(object o, string name) =>
            o.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)?.GetValue(o);

        static object Member(object o, string name) =>
            new[] { o.GetType() }.Concat(o.GetType().GetInterfaces()).Select(t => t.GetProperty(name)).First(p => p != null).GetValue(o);

        static bool HasMethod(object o, string name) => o.GetType().GetMethod(name) != null;

        static void Call(object o, string name, params object[] args) => o.GetType().GetMethod(name).Invoke(o, args);

        sealed class DeviceError : Exception { public DeviceError(string message) : base(message) { } }
        sealed class AppCrash : Exception { public AppCrash(Exception inner) : base(inner.Message, inner) { } }

        // The UI thread's loop: one queue, and the count of async operations started on it.
        sealed class UiContext : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
            int ops;
            public int Ops => ops;
            public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == UiThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
            public override void OperationStarted() => Interlocked.Increment(ref ops);
            public override void OperationCompleted() => Interlocked.Decrement(ref ops);
            public override SynchronizationContext CreateCopy() => this;
            public bool RunOne(int ms)
            {
                if (!queue.TryTake(out var item, ms)) return false;
                Guard(() => item.Item1(item.Item2));
                return true;
            }
        }
    }
}
