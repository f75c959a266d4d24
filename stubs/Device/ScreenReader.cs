// Stand-in for the handheld device (see Handheld.cs): reads the screen from the Xamarin.Forms
// element tree, in the format Handheld.cs describes, and collects what the commands can tap or fill.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DevExpress.Mobile.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    /// <summary>
    /// Something on screen a command can act on, found by any of its names. Act gets the text to
    /// fill (null for a tap) and returns null, or why it could not be done.
    /// </summary>
    internal sealed class Target
    {
        public Target(bool enabled, Func<string, string> act, params string[] names)
        {
            Enabled = enabled;
            Act = act;
            Names = names.Where(n => !string.IsNullOrEmpty(n)).ToArray();
        }

        public string[] Names { get; }
        public bool Enabled { get; }
        public Func<string, string> Act { get; }

        public static Target Tap(bool enabled, Action act, params string[] names)
        {
            return new Target(enabled, text => { act(); return null; }, names);
        }

        /// <summary>
        /// The first with that exact name in screen order, else the first ignoring case.
        /// </summary>
        public static Target Find(List<Target> targets, string name)
        {
            return targets.FirstOrDefault(t => t.Names.Contains(name))
                ?? targets.FirstOrDefault(t => t.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
        }
    }

    internal sealed class ScreenReader
    {
        private readonly StringBuilder _text = new StringBuilder();
        private string _lastLabel;
        private bool _onLabelLine;
        private Switch _lineSwitch;
        private bool _lineSwitchEnabled;
        private int _lineStart;

        public List<Target> Taps { get; } = new List<Target>();

        public List<Target> Fields { get; } = new List<Target>();

        public static ScreenReader Read(List<Page> chain, List<object> alerts, string noPage)
        {
            var reader = new ScreenReader();
            if (chain.Count == 0)
            {
                reader.Line("== " + noPage);
            }
            else
            {
                Page top = chain[chain.Count - 1];
                reader.Line("== " + top.Title);
                foreach (ToolbarItem item in chain.SelectMany(p => p.ToolbarItems))
                {
                    reader.Line("{" + item.Text + "}");
                    reader.Taps.Add(Target.Tap(item.IsEnabled, ((IMenuItemController)item).Activate, item.Text));
                }
                FlyoutPage flyout = chain.OfType<FlyoutPage>().LastOrDefault();
                if (flyout != null && flyout.IsPresented)
                {
                    reader.Walk(flyout.Flyout, true, null);
                }
                reader.Walk(top, true, null);
            }
            // Windows the app added over other apps, such as a floating button.
            foreach (Android.Views.View overlay in Android.Views.WindowManagerImpl.Instance.Views.Where(v => v.Visibility == Android.Views.ViewStates.Visible))
            {
                reader.Line("(overlay)");
                reader.Taps.Add(Target.Tap(true, () => overlay.PerformClick(), "overlay"));
            }
            foreach (object alert in alerts)
            {
                var a = alert as AlertArguments;
                string title = a != null ? a.Title + ": " + a.Message : ((ActionSheetArguments)alert).Title + ":";
                reader.Line("! " + title + string.Concat(DeviceHost.Buttons(alert).Select(b => " [" + b + "]")));
            }
            return reader;
        }

        public override string ToString()
        {
            return _text.ToString().TrimEnd('\n');
        }

        private void Line(string text)
        {
            _lineStart = _text.Length;
            _text.Append(text).Append('\n');
            _onLabelLine = false;
            _lineSwitch = null;
        }

        private void Walk(Element element, bool enabled, View tapOwner)
        {
            var visual = element as VisualElement;
            if (visual != null)
            {
                if (!visual.IsVisible)
                {
                    return;
                }
                enabled = enabled && visual.IsEnabled;
            }
            var view = element as View;
            if (view != null && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                tapOwner = view;
            }

            switch (element)
            {
                case Label label:
                    AddLabel(label, enabled, tapOwner);
                    return;
                case Image image:
                    // An image shows only when it can be tapped, by its file name or as "image".
                    if (tapOwner == image)
                    {
                        string name = (image.Source as FileImageSource)?.File ?? "image";
                        Line("(" + name + ")");
                        Taps.Add(Target.Tap(enabled, () => SendTapped(image), name));
                    }
                    return;
                case Button button:
                    Line("(" + button.Text + ")");
                    Taps.Add(Target.Tap(enabled, button.SendClicked, button.Text));
                    return;
                case Entry entry:
                    // A fill sets Text in a single assignment, so the entry raises one TextChanged
                    // for the whole string, unlike typing on Android, where the entry renderer
                    // updates Text after each keystroke.
                    AddField(entry, entry.Placeholder, entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text, enabled, text =>
                    {
                        entry.Text = text;
                        entry.Focus();
                        entry.SendCompleted();
                        return null;
                    });
                    return;
                case Editor editor:
                    AddField(editor, editor.Placeholder, editor.Text, enabled, text =>
                    {
                        editor.Text = text;
                        editor.Focus();
                        editor.SendCompleted();
                        return null;
                    });
                    return;
                case SearchBar search:
                    // Android's search key submits the query and takes the focus away.
                    AddField(search, search.Placeholder, search.Text, enabled, text =>
                    {
                        search.Text = text;
                        search.Focus();
                        ((ISearchBarController)search).OnSearchButtonPressed();
                        search.Unfocus();
                        return null;
                    });
                    return;
                case Switch toggle:
                    AddSwitch(toggle, enabled);
                    return;
                case Picker picker:
                    // The fill sets SelectedIndex directly and opens no selection dialog, unlike
                    // the Android picker renderer, which shows a dialog to choose from; text not
                    // among Items leaves the selection as it was.
                    AddField(picker, picker.Title, picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "", enabled, text =>
                    {
                        int index = picker.Items.IndexOf(text);
                        if (index < 0)
                        {
                            return "not in the list: " + text;
                        }
                        picker.SelectedIndex = index;
                        return null;
                    });
                    return;
                case DatePicker datePicker:
                    Line("[" + datePicker.Date.ToString(datePicker.Format, CultureInfo.CurrentCulture) + "]");
                    // The text is parsed in the current culture and set as Date directly, without
                    // the date picker dialog that the Android renderer opens on a touch.
                    Fields.Add(new Target(enabled, text =>
                    {
                        DateTime date;
                        if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                        {
                            return "not a date: " + text;
                        }
                        datePicker.Date = date;
                        return null;
                    }, _lastLabel));
                    return;
                case ListView list:
                    AddItems(list, enabled);
                    return;
                case GridControl grid:
                    AddGrid(grid, enabled);
                    return;
            }

            foreach (Element child in element.LogicalChildren.ToList())
            {
                Walk(child, enabled, tapOwner);
            }
        }

        private void AddLabel(Label label, bool enabled, View tapOwner)
        {
            string text = label.Text ?? label.FormattedText?.ToString();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            Switch toggle = _lineSwitch;
            if (toggle != null)
            {
                _text.Length = _lineStart;
                Line(text + " " + (toggle.IsToggled ? "<on>" : "<off>"));
                Taps.Add(Target.Tap(_lineSwitchEnabled, () => toggle.IsToggled = !toggle.IsToggled, text));
            }
            else
            {
                Line(text);
                _onLabelLine = true;
            }
            _lastLabel = text;
            if (tapOwner != null)
            {
                Taps.Add(Target.Tap(enabled, () => SendTapped(tapOwner), text));
            }
        }

        private static void SendTapped(View view)
        {
            // Only recognizers with NumberOfTapsRequired of 1 fire, each once per command, so a
            // recognizer that needs a double tap never fires from a tap here, unlike a real touch
            // screen.
            foreach (TapGestureRecognizer recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(r => r.NumberOfTapsRequired == 1).ToList())
            {
                recognizer.SendTapped(view);
            }
        }

        private void AddField(View field, string name, string text, bool enabled, Func<string, string> fill)
        {
            Line("[" + name + ": " + text + "]");
            Fields.Add(new Target(enabled, fill, name, _lastLabel));
        }

        /// <summary>
        /// A switch shows after its label, the one just before it or else the one just after it, on
        /// one line; a tap on that label toggles it.
        /// </summary>
        private void AddSwitch(Switch toggle, bool enabled)
        {
            string state = toggle.IsToggled ? "<on>" : "<off>";
            if (_onLabelLine)
            {
                _text.Insert(_text.Length - 1, " " + state);
                Taps.Add(Target.Tap(enabled, () => toggle.IsToggled = !toggle.IsToggled, _lastLabel));
                _onLabelLine = false;
                return;
            }
            Line(state);
            _lineSwitch = toggle;
            _lineSwitchEnabled = enabled;
        }

        /// <summary>
        /// One line per item with the labels of its cell; a tap selects the item and raises
        /// ItemTapped, as a touch on the row does. A switch in the cell shows at the end of its line
        /// and a tap toggles it instead.
        /// </summary>
        private void AddItems(ListView list, bool enabled)
        {
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                Cell cell = cells[i];
                int index = i;
                var texts = new List<string>();
                var toggles = new List<Switch>();
                var textCell = cell as TextCell;
                if (textCell != null)
                {
                    texts.Add(textCell.Text);
                    texts.Add(textCell.Detail);
                }
                var viewCell = cell as ViewCell;
                if (viewCell != null)
                {
                    CollectLabels(viewCell.View, texts, toggles);
                }
                texts.RemoveAll(string.IsNullOrEmpty);
                string text = string.Join(" ", texts);
                string[] names = new[] { text }.Concat(texts).ToArray();
                Switch toggle = toggles.FirstOrDefault();
                if (toggle != null)
                {
                    Line("- " + text + " " + (toggle.IsToggled ? "<on>" : "<off>"));
                    Taps.Add(Target.Tap(enabled && cell.IsEnabled && toggle.IsEnabled, () => toggle.IsToggled = !toggle.IsToggled, names));
                    continue;
                }
                Line("- " + text);
                Taps.Add(Target.Tap(enabled && cell.IsEnabled, () => list.NotifyRowTapped(index, cell), names));
            }
        }

        private static void CollectLabels(Element element, List<string> texts, List<Switch> toggles)
        {
            var visual = element as VisualElement;
            if (element == null || (visual != null && !visual.IsVisible))
            {
                return;
            }
            var label = element as Label;
            if (label != null)
            {
                texts.Add(label.Text ?? label.FormattedText?.ToString());
                return;
            }
            var toggle = element as Switch;
            if (toggle != null)
            {
                toggles.Add(toggle);
                return;
            }
            foreach (Element child in element.LogicalChildren)
            {
                CollectLabels(child, texts, toggles);
            }
        }

        /// <summary>
        /// The header of the visible columns, then the rows. A tap on a row selects it, a tap on the
        /// selected row is a double tap; a tap on a column header is a long press.
        /// </summary>
        private void AddGrid(GridControl grid, bool enabled)
        {
            List<GridColumn> columns = grid.Columns.Where(c => c.IsVisible).ToList();
            Line("| " + string.Join(" | ", columns.Select(c => c.Caption)) + " |");
            foreach (GridColumn column in columns)
            {
                Taps.Add(Target.Tap(enabled, grid.LongPressColumnHeader, column.Caption));
            }
            for (int row = 0; row < grid.VisibleRowCount; row++)
            {
                int handle = row;
                string[] cells = columns.Select(c => grid.GetDisplayText(handle, c.FieldName)).ToArray();
                Line((row == grid.SelectedRowHandle ? "> " : "") + "| " + string.Join(" | ", cells) + " |");
                Taps.Add(Target.Tap(enabled, () =>
                {
                    if (grid.SelectedRowHandle == handle)
                    {
                        grid.DoubleTapRow(handle);
                    }
                    else
                    {
                        grid.TapRow(handle);
                    }
                }, cells));
            }
        }
    }
}
