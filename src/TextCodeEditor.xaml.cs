/*
 * A dialog for editing a text that contains brace-wrapped codes: the caller passes the text and a
 * list of code entries, and the user inserts the selected list entry at the caret. Moving the
 * caret into a "{...}" span selects that entry in the list. Optional tabs (Groups) narrow the list
 * to subsets of the codes, and switching tabs swaps the list's source. OK stores the trimmed edit
 * back in Text for the caller to read after the dialog closes. SingleLineText must be set before
 * the window loads, because the layout is rebuilt only in Window_Loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace ZaltaLix.Controls
{
    public partial class TextCodeEditor : Window
    {
        public string Text { get; set; }
        public List<DictionaryEntry> Codes { get; set; }

        /// <summary>
        /// ExplicitCapture keeps only the named group, so each match has group 0 (braces included)
        /// and "code". Nested input such as "{a{b}}" matches only "{b}".
        /// </summary>
        Regex m_rxCode = new Regex("{(?<code>[^{}]+)}", RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.ExplicitCapture);

        public TextCodeEditor(string text, List<DictionaryEntry> codes, bool showMathButton = false)
        {
            // A null text throws here, before the window is built.
            Text = text.Trim();
            Codes = codes;

            InitializeComponent();

            if (showMathButton)
            {
                btnMath.Visibility = Visibility.Visible;
            }

            txtLabel.Text = Text;
            ctrlListOptions.ItemsSource = Codes;
            ctrlGroups.DataContext = codes;
        }

        /// <summary>
        /// Configures the tab panel display naming and content.
        /// </summary>
        public void Groups(Dictionary<string, List<string>> groups)
        {
            // With no groups, the tab panel keeps its default visibility.
            if (groups == null || groups.Count == 0)
            {
                return;
            }

            // Label : code values
            foreach (var group in groups)
            {
                var _tabItem = new System.Windows.Controls.TabItem();
                _tabItem.Header = group.Key;

                // Identify the code value(s) for these labels
                List<DictionaryEntry> _group = new List<DictionaryEntry>();
                // Entries follow the tag order of this group. A tag with no matching code Value is
                // skipped, and only the first match per tag is copied.
                foreach(var tag in group.Value) // labels
                {
                    foreach(DictionaryEntry de in Codes) // assorted codes
                    {
                        if ( (de.Value as string) == tag)
                        {
                            // match
                            _group.Add(new DictionaryEntry(de.Key, de.Value));
                            break;
                        }
                    }
                }

                // Assign the tab content and add the tab to the panel
                _tabItem.DataContext = _group;
                ctrlGroups.Items.Add(_tabItem);
            }

            if (ctrlGroups.Items.Count > 0)
            {
                ctrlGroups.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Set to true for single line inputs
        /// </summary>
        public bool SingleLineText { get; set; }

        /// <summary>
        /// Runs once per load, so changing SingleLineText afterwards has no effect on the layout.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.HideMinMaxButtons(this);

            if (SingleLineText)
            {
                AdjustLayout();
            }

            txtLabel.Focus();
        }

        private void AdjustLayout()
        {
            // Remove all but one line of the text box
            txtLabel.MinLines = 1;
            // Single-line layout: with no wrapping and no Return, Enter cannot break the text into
            // lines.
            txtLabel.MaxLines = 1;
            txtLabel.TextWrapping = TextWrapping.NoWrap;
            txtLabel.AcceptsReturn = false;

            // Shrink the height of the row
            txtLabel.Height = 22; // win8 12pt text height

            // Create a row after the text box
            int _row = 4;

            // spacer row
            RowDefinition _rowDef = new RowDefinition();
            _rowDef.Height = GridLength.Auto;
            // Four rows are inserted from index 4: an auto row for the label (4), a star row for
            // the list (5), a 5-pixel gap (6) and an auto row for the insert button (7).
            ctrlGrid.RowDefinitions.Insert(_row, _rowDef);
            // label
            lblCodes.SetValue(Grid.RowProperty, _row++);
            lblCodes.SetValue(Grid.ColumnProperty, 0);

            // spacer row
            _rowDef = new RowDefinition();
            _rowDef.Height = new GridLength(1, GridUnitType.Star);
            ctrlGrid.RowDefinitions.Insert(_row, _rowDef);
            // codes list
            ctrlListOptions.SetValue(Grid.ColumnProperty, 0);
            ctrlListOptions.SetValue(Grid.RowProperty, _row++);

            // spacer row
            _rowDef = new RowDefinition();
            _rowDef.Height = new GridLength(5);
            ctrlGrid.RowDefinitions.Insert(_row++, _rowDef);

            // spacer row
            _rowDef = new RowDefinition();
            _rowDef.Height = GridLength.Auto;
            ctrlGrid.RowDefinitions.Insert(_row, _rowDef);
            // button
            btnInsertCode.SetValue(Grid.RowProperty, _row++);
            btnInsertCode.SetValue(Grid.ColumnProperty, 0);

            // pull the text box up next to the label - no spacing
            ctrlGrid.RowDefinitions[1].Height = GridLength.Auto;

            // The second removal takes the column that moved into index 1 after the first, so the
            // original columns 1 and 2 both go.
            ctrlGrid.ColumnDefinitions.RemoveAt(1);
            ctrlGrid.ColumnDefinitions.RemoveAt(1);

            // The OK/Cancel panel is moved to whatever is now the last row, after the inserted
            // rows.
            spOkCancel.SetValue(Grid.RowProperty, ctrlGrid.RowDefinitions.Count - 1);
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            var sCode = (string)ctrlListOptions.SelectedValue;
            if (sCode == null) return;

            string _textIn = txtLabel.Text;
            if (txtLabel.SelectionLength > 0)
            {
                // Replaces the selection: SelectionLength characters are removed starting at
                // CaretIndex, and the code then goes in at that same index.
                _textIn = _textIn.Remove(txtLabel.CaretIndex, txtLabel.SelectionLength);
                txtLabel.SelectionLength = 0;
            }

            txtLabel.Text = _textIn.Insert(txtLabel.CaretIndex, sCode);
        }

        private void Math_Click(object sender, RoutedEventArgs e)
        {
            int index = txtLabel.SelectionStart;
            int length = txtLabel.SelectionLength;
            // The closing brace goes in first, after the selection, so index still points at the
            // selection's start for the second insert. For "a+b" fully selected: "a+b}", then
            // "{MATH a+b}". With no selection, "{MATH }" is inserted at the caret.
            txtLabel.Text = txtLabel.Text.Insert(index + length, "}");
            txtLabel.Text = txtLabel.Text.Insert(index, "{MATH ");
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Text = txtLabel.Text.Trim();
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Label_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // see if the cursor is within one of the codes
            // if so, then select that code in list

            var _caret = txtLabel.CaretIndex;
            var _matches = m_rxCode.Matches(txtLabel.Text);
            if (_matches.Count < 1) return;

            foreach (var m in _matches)
            {
                foreach (Group g in ((Match)m).Groups)
                {
                    // Group 0 spans the whole match, so it is tested before "code" and matches
                    // first, selecting the value with its braces. For "Hi {Name}" with caret 5:
                    // index 3, length 6, 3 <= 5 < 9, so "{Name}" is selected. A caret at 9, just
                    // after the brace, is outside.
                    if (g.Index <= _caret && _caret < g.Index + g.Length)
                    {
                        ctrlListOptions.SelectedValue = g.Value;
                        ctrlListOptions.ScrollIntoView(ctrlListOptions.SelectedItem);

                        return;
                    }
                }
            }
        }

        private void ctrlGroups_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.TabControl)
            {
                // Each tab's DataContext holds the list built in Groups, which becomes the list's
                // item source.
                ctrlListOptions.ItemsSource = (ctrlGroups.SelectedItem as System.Windows.Controls.TabItem).DataContext as List<DictionaryEntry>;
            }
        }
    }
}
