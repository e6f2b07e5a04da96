/*
 * Shows a file or folder path in a text box, shortened to fit the box's width, and lets the user
 * pick a new path through an open, save or folder dialog. Every write to FileName first passes a
 * coerce step, where ValidateFile can reject it. A change callback then redraws the shortened
 * text, shows the inline edit button only for an existing file outside save mode, and raises
 * ValueChanged. Browse_Click takes the start folder, name, extension and filter list from the
 * current FileName and the Include flags, through BuildFilters and FindFilterIndex, and writes the
 * dialog's result back into FileName. The nested converter measures text in the text box's font to
 * decide what fits, and IsLicensed turns the whole control on or off.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.Diagnostics;


namespace ZaltaLix.Controls
{
    /// <summary>
    /// Interaction logic for FileBrowse.xaml
    /// </summary>
    public partial class FileBrowse : UserControl, IRPSSetAsUnlicensed
    {
        /// <summary>
        /// Created lazily by the FileNameConverter getter, so it stays null until something reads
        /// that property.
        /// </summary>
        FileNameEllipsisConverter m_FileNameConverter = null;
        /// <summary>
        /// Stays null when its constructor throws in FileBrowse_Loaded; GetProjectFolder copes with
        /// that by returning an empty string.
        /// </summary>
        private TrimbleShim TrimbleShim;

        /// <summary>
        /// The bindings are set up in Loaded rather than here; the handlers below keep the
        /// shortened text matched to the current width.
        /// </summary>
        public FileBrowse()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FileBrowse_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(FileBrowse_SizeChanged);
        }

        /// <summary>
        /// Text is bound one way through the ellipsis converter, while the tooltip is bound with no
        /// converter, so hovering always shows the full path. Both bindings and the shim are built
        /// again each time Loaded fires.
        /// </summary>
        void FileBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup the binding
            Binding myBinding = new Binding("FileName");
            myBinding.Mode = BindingMode.OneWay;
            myBinding.Source = this;
            myBinding.Converter = m_FileNameConverter;
            BindingOperations.SetBinding(ctrlFile, TextBox.TextProperty, myBinding);

            myBinding = new Binding("FileName");
            myBinding.Mode = BindingMode.OneWay;
            myBinding.Source = this;
            BindingOperations.SetBinding(ctrlFile, ToolTipProperty, myBinding);

            // A failure to create the shim is ignored. Project-folder browsing then has no folder
            // to start in.
            try
            {
                TrimbleShim = new TrimbleShim();
            }
            catch {}
        }

        /// <summary>
        /// The converter is tied to ctrlFile and takes that box's font when it is created, so it
        /// needs the template parts to exist already.
        /// </summary>
        public FileNameEllipsisConverter FileNameConverter
        {
            get
            {
                if (m_FileNameConverter == null)
                {
                    m_FileNameConverter = new FileNameEllipsisConverter(ctrlFile);
                }

                return m_FileNameConverter;
            }
        }

        /// <summary>
        /// Shortening is redone on resize because the fit test depends on ctrlFile.ActualWidth; an
        /// empty name is skipped.
        /// </summary>
        void FileBrowse_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(FileName)) { return; }

            ctrlFile.Text = FileNameConverter.Convert(FileName, typeof(string), null, null) as string;
        }

        /// <summary>
        /// Unlike the control-level handler, this one converts even when FileName is empty.
        /// </summary>
        void ctrlFile_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ctrlFile.Text = FileNameConverter.Convert(FileName, typeof(string), null, null) as string;
        }

        /// <summary>
        /// Raised from the FileName change callback with the old and the new value, after the
        /// displayed text has been updated.
        /// </summary>
        public event FileNameChangedEventHandler ValueChanged;
        public void OnValueChanged(FileNameChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// The menu item's name decides the mode: "menuProjectData" starts in the project folder
        /// and "menuSettingsData" in the local settings folder; any other sender, such as a button,
        /// starts next to the current file.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            //Is this a projectfolder browse
            bool bIsProjectFolderBrowse = (sender != null && sender is MenuItem && (sender as MenuItem).Name == "menuProjectData");
            //Is this a Settings folder browse
            bool bIsSettingsFolderBrowse = (sender != null && sender is MenuItem && (sender as MenuItem).Name == "menuSettingsData");

            // Specify the file's name and type
            string filename = this.FileName;
            // Stays empty unless the current path's folder exists on disk; an empty value is later
            // skipped because Directory.Exists fails for it.
            string fileDir = string.Empty;
            if (!string.IsNullOrEmpty(filename))
            {
                string dir = Path.GetDirectoryName(filename);
                if (Directory.Exists(dir))
                {
                    fileDir = dir;
                }
            }
            // A worked case: FileName "C:\a\b.csv" that exists gives fileDir "C:\a", fileName
            // "b.csv" and fileExt "csv" in the block below. With no such file, DefaultFileName and
            // FileExtension are used as they stand.
            string fileName = DefaultFileName;
            string fileExt = FileExtension;
            // Built from the lowercase form of the current file's extension, so that file's own
            // type is always offered in the filter.
            string filter = BuildFilters(filename);

            // If the filename is not empty
            if (File.Exists(filename) || (this.IsSaveMode && !string.IsNullOrEmpty(filename)))
            {
                // In save mode the name is taken even when the file does not exist yet, so a
                // planned output path is kept as the suggestion.
                fileDir = Path.GetDirectoryName(filename);
                fileName = Path.GetFileName(filename);
                string ext = Path.GetExtension(filename);
                if (!string.IsNullOrEmpty(ext))
                {
                    // Drops the leading dot, so ".csv" becomes "csv", the form DefaultExt and
                    // FindFilterIndex expect.
                    fileExt = ext.Substring(1);
                }
            }
            else if (string.IsNullOrEmpty(fileName))
            {
                // With no default name, a wildcard on the extension is shown, for example "*.valmemex".
                fileName = "*." + fileExt;
            }

            // Determine couple properties for the dialog
            int filterIndex = FindFilterIndex(filter, fileExt);
            // The menu choices override any folder taken from the current path. An empty project
            // folder leaves the file dialog on its default and the folder dialog with an empty
            // selection.
            if (bIsProjectFolderBrowse)
            { fileDir = GetProjectFolder(); }
            if (bIsSettingsFolderBrowse)
            { fileDir = FileUtilities.GetLocalFolder(); }

            // Display the appropriate dialog
            if (this.BrowseForFolder)
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog();
                // For menu browses the start path is the chosen special folder; otherwise it is
                // the current path's parent, even when that folder does not exist.
                if (folderBrowseDialog != null)
                {
                    if (bIsProjectFolderBrowse || bIsSettingsFolderBrowse)
                    {
                        folderBrowseDialog.SelectedPath = fileDir;
                    }
                    else if (!string.IsNullOrEmpty(filename))
                    {
                        folderBrowseDialog.SelectedPath = Path.GetDirectoryName(filename);
                    }
                    if (!string.IsNullOrEmpty(this.FolderBrowseDescription))
                    {
                        folderBrowseDialog.Description = this.FolderBrowseDescription;
                    }

                    // The selected path goes through SetValue, so it is coerced by ValidateFile
                    // and raises ValueChanged like any other write.
                    if (System.Windows.Forms.DialogResult.OK == folderBrowseDialog.ShowDialog())
                    {
                        this.SetValue(FileNameProperty, folderBrowseDialog.SelectedPath);
                    }
                }
            }
            else
            {
                // Create the open file name
                Microsoft.Win32.FileDialog openDialog = null;
                // Save mode switches to a save dialog; both dialogs share the
                // Microsoft.Win32.FileDialog base, so one set of options serves both.
                if (this.IsSaveMode)
                {
                    openDialog = new SaveFileDialog();
                }
                else
                {
                    openDialog = new OpenFileDialog();
                }

                if (openDialog != null)
                {
                    openDialog.FileName = fileName;
                    openDialog.DefaultExt = fileExt;
                    // A 1-based index among the pattern sections; FindFilterIndex falls back to 1,
                    // the first filter, when the extension is not listed.
                    openDialog.FilterIndex = filterIndex;
                    openDialog.Filter = filter;

                    if (Directory.Exists(fileDir))
                    {
                        openDialog.InitialDirectory = fileDir;
                    }

                    if ((bool)openDialog.ShowDialog())
                    {
                        // If ValidateFile rejects the chosen name, the coerce step keeps the old
                        // value, so FileName still equals filename and the directory below is not
                        // changed.
                        this.SetValue(FileNameProperty, openDialog.FileName);

                        // No need to change directory if user just cancelled dialog and did not actually change the file
                        if (filename != FileName && !bIsProjectFolderBrowse && !string.IsNullOrEmpty(FileName))
                        {
                            // Set the current directory to where the file is
                            Directory.SetCurrentDirectory(Path.GetDirectoryName(this.FileName));
                        }
                    }
                }
            }
        }
        #region DependencyProperty - FolderBrowseDescription
        /// <summary>
        /// Shown as the folder dialog's description when not empty; file dialogs ignore it.
        /// </summary>
        public string FolderBrowseDescription
        {
            get { return (string)GetValue(FolderBrowseDescriptionProperty); }
            set { SetValue(FolderBrowseDescriptionProperty, value); }
        }

        public static readonly DependencyProperty FolderBrowseDescriptionProperty =
        DependencyProperty.Register("FolderBrowseDescription", typeof(string), typeof(FileBrowse), new UIPropertyMetadata(string.Empty));
        #endregion

        #region DependencyProperty - IsSaveMode
        /// <summary>
        /// Selects a save dialog over an open dialog, lets a path that does not exist yet seed the
        /// dialog, and hides the inline edit button.
        /// </summary>
        public bool IsSaveMode
        {
            get { return (bool)GetValue(IsSaveModeProperty); }
            set { SetValue(IsSaveModeProperty, value); }
        }

        public static readonly DependencyProperty IsSaveModeProperty =
        DependencyProperty.Register("IsSaveMode", typeof(bool), typeof(FileBrowse), new UIPropertyMetadata(false));
        #endregion

        #region DependencyProperty - FileName
        /// <summary>
        /// Returns true to accept a proposed FileName; false makes the coerce step keep the current
        /// value.
        /// </summary>
        public delegate bool ValidateFileDelegate(string filename);

        public ValidateFileDelegate ValidateFile { get; set; }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        /// <summary>
        /// Binds two way by default, so a plain binding in markup pushes dialog choices back to the
        /// source.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
        DependencyProperty.Register("FileName",
                                    typeof(string),
                                    typeof(FileBrowse),
                                    new FrameworkPropertyMetadata(string.Empty,
                                                                  FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,

                                    (o, args) =>
                                    {
                                        if (o is FileBrowse)
                                        {
                                            FileBrowse ctrl = o as FileBrowse;

                                            // A null new value is treated as an empty string for
                                            // display and for the existence check, but the event
                                            // still gets the raw old value.
                                            string fileName = args.NewValue as string ?? string.Empty;

                                            if (ctrl.FileNameConverter != null)
                                            {
                                                ctrl.ctrlFile.Text = ctrl.FileNameConverter.Convert(fileName, typeof(string), null, null) as string;
                                            }

                                            // The edit button only makes sense for a file that
                                            // already exists; a folder path fails File.Exists, so
                                            // it hides the button too.
                                            ctrl.ctrlInlineEdit.Visibility = (File.Exists(fileName) && !ctrl.IsSaveMode) ?
                                                                              Visibility.Visible : Visibility.Collapsed;

                                            ctrl.OnValueChanged(new FileNameChangedEventArgs((string)args.OldValue, fileName));
                                        }
                                    },

                                    (obj, value) =>
                                    {
                                        if (obj is FileBrowse)
                                        {
                                            FileBrowse ctrl = obj as FileBrowse;
                                            // With no validator set, every value is accepted
                                            // unchanged.
                                            if (ctrl != null && ctrl.ValidateFile != null)
                                            {
                                                if (ctrl.ValidateFile((string)value) == true)
                                                {
                                                    return value;
                                                }
                                                else
                                                {
                                                    // Rejection returns the current value, so the
                                                    // property does not change and no change callback or
                                                    // ValueChanged follows.
                                                    return ctrl.FileName;
                                                }
                                            }
                                        }

                                        return value;

                                    }

                                    ));
        #endregion

        #region DependencyProperty - FileExtension
        public string FileExtension
        {
            get { return (string)GetValue(FileExtensionProperty); }
            set { SetValue(FileExtensionProperty, value); }
        }

        /// <summary>
        /// The default extension and DefaultFileName both assume the valmemex type.
        /// </summary>
        public static readonly DependencyProperty FileExtensionProperty =
        DependencyProperty.Register("FileExtension", typeof(string), typeof(FileBrowse), new UIPropertyMetadata("valmemex"));
        #endregion

        #region DependencyProperty - DefaultFileName
        /// <summary>
        /// Its default equals the wildcard Browse_Click would build itself, so that fallback runs
        /// only when this is set to an empty string.
        /// </summary>
        public string DefaultFileName
        {
            get { return (string)GetValue(DefaultFileNameProperty); }
            set { SetValue(DefaultFileNameProperty, value); }
        }

        public static readonly DependencyProperty DefaultFileNameProperty =
        DependencyProperty.Register("DefaultFileName", typeof(string), typeof(FileBrowse), new UIPropertyMetadata("*.valmemex"));
        #endregion

        #region DependencyProperty - AllowEdit
        /// <summary>
        /// Declared with no change callback here.
        /// </summary>
        public bool AllowEdit
        {
            get { return (bool)GetValue(AllowEditProperty); }
            set { SetValue(AllowEditProperty, value); }
        }

        public static readonly DependencyProperty AllowEditProperty =
        DependencyProperty.Register("AllowEdit", typeof(bool), typeof(FileBrowse), new UIPropertyMetadata(false));
        #endregion

        #region DependencyProperty - IncludeTxtExtension
        public bool IncludeTxtExtension
        {
            get { return (bool)GetValue(IncludeTxtExtensionProperty); }
            set { SetValue(IncludeTxtExtensionProperty, value); }
        }

        public static readonly DependencyProperty IncludeTxtExtensionProperty =
        DependencyProperty.Register("IncludeTxtExtension", typeof(bool), typeof(FileBrowse), new UIPropertyMetadata(false));
        #endregion

        #region DependencyProperty - IncludeVALMEMEXExtension
        public bool IncludeVALMEMEXExtension
        {
            get { return (bool)GetValue(IncludeVALMEMEXExtensionProperty); }
            set { SetValue(IncludeVALMEMEXExtensionProperty, value); }
        }

        public static readonly DependencyProperty IncludeVALMEMEXExtensionProperty =
        DependencyProperty.Register("IncludeVALMEMEXExtension", typeof(bool), typeof(FileBrowse), new UIPropertyMetadata(false));
        #endregion

        #region DependencyProperty - IncludeCSVExtension
        public bool IncludeCSVExtension
        {
            get { return (bool)GetValue(IncludeCSVExtensionProperty); }
            set { SetValue(IncludeCSVExtensionProperty, value); }
        }

        public static readonly DependencyProperty IncludeCSVExtensionProperty =
        DependencyProperty.Register("IncludeCSVExtension", typeof(bool), typeof(FileBrowse), new UIPropertyMetadata(false));
        #endregion

        #region DependencyProperty - IncludeAllFilesExtension
        /// <summary>
        /// On by default, unlike the other Include flags, so "All files (*.*)" closes the filter
        /// list unless turned off.
        /// </summary>
        public bool IncludeAllFilesExtension
        {
            get { return (bool)GetValue(IncludeAllFilesExtensionProperty); }
            set { SetValue(IncludeAllFilesExtensionProperty, value); }
        }

        public static readonly DependencyProperty IncludeAllFilesExtensionProperty =
        DependencyProperty.Register("IncludeAllFilesExtension", typeof(bool), typeof(FileBrowse), new UIPropertyMetadata(true));
        #endregion

        #region DependencyProperty - OtherFilter
        /// <summary>
        /// Inserted into the dialog filter as it is, right after the valmemex entry, and also used
        /// to decide whether the current file's type is already covered.
        /// </summary>
        public string OtherFilter
        {
            get { return (string)GetValue(OtherFilterProperty); }
            set { SetValue(OtherFilterProperty, value); }
        }

        /// <summary>
        /// The change callback throws ArgumentException on a bad format, which reaches whoever set
        /// the property.
        /// </summary>
        public static readonly DependencyProperty OtherFilterProperty =
        DependencyProperty.Register("OtherFilter", typeof(string), typeof(FileBrowse), new UIPropertyMetadata(string.Empty,

            (o, args) =>
            {
                if (o is FileBrowse)
                {
                    string val = (string)args.NewValue;
                    // Clearing the filter skips every check.
                    if (string.IsNullOrEmpty(val))
                    {
                        return;
                    }

                    // First, we do a basic check to make sure that the value is valid according to the
                    // dialog parameters. Should work like an OFD filter. Start with description, use | every other seg.
                    // Build and parse up the argument
                    string[] filterItems = val.Split(new char[] { '|' });

                    // Description and pattern sections come in pairs, so an odd count like
                    // "Data|*.dat|Extra" is rejected.
                    if (filterItems.Length % 2 != 0)
                    {
                        throw new ArgumentException("The filter is not formatted correctly, invalid number of sections.");
                    }

                    // Step through and check each argument
                    for (int i = 0; i <= filterItems.Length; i++)
                    {
                        if (i % 2 != 0 &&
                            string.Compare(filterItems[i].Substring(0, 2), "*.") != 0)
                        {
                            throw new ArgumentException("The filter is not formatted correctly. Extension must start with  \"*.\".");
                        }
                    }
                }

            }));
        #endregion

        #region DependencyProperty - Title
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The title label is collapsed for null or whitespace titles, so it takes no layout space.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(FileBrowse),
                                    new UIPropertyMetadata(null,
                                                          (o, args) =>
                                                          {
                                                              FileBrowse ctrl = o as FileBrowse;
                                                              if (ctrl != null)
                                                              {
                                                                  // Trimming means "  " counts as no title, and a
                                                                  // non-empty title is shown without its outer spaces.
                                                                  string titleVal = ((string)args.NewValue ?? string.Empty).Trim();
                                                                  ctrl.ctrlTitle.Visibility = string.IsNullOrEmpty(titleVal) ?
                                                                        Visibility.Collapsed : Visibility.Visible;
                                                                  ctrl.ctrlTitle.Content = titleVal;
                                                              }
                                                          }));
        #endregion

        #region DependencyProperty - ShowProjectFolderBrowse
        /// <summary>
        /// Shows or hides the project-folder menu item; the callback runs only when the value
        /// changes from its default of true.
        /// </summary>
        public bool ShowProjectFolderBrowse
        {
            get { return (bool)GetValue(ShowProjectFolderBrowseProperty); }
            set { SetValue(ShowProjectFolderBrowseProperty, value); }
        }

        public static readonly DependencyProperty ShowProjectFolderBrowseProperty =
        DependencyProperty.Register("ShowProjectFolderBrowse", typeof(bool), typeof(FileBrowse),
                                    new UIPropertyMetadata(true,
                                                          (o, args) =>
                                                          {
                                                              FileBrowse ctrl = o as FileBrowse;
                                                              if (ctrl != null)
                                                              {
                                                                  ctrl.menuProjectData.Visibility = (bool)args.NewValue ?
                                                                        Visibility.Visible : Visibility.Collapsed;
                                                              }
                                                          }));
        #endregion

        #region DependencyProperty - BrowseForFolder
        public bool BrowseForFolder
        {
            get { return (bool)GetValue(BrowseForFolderProperty); }
            set { SetValue(BrowseForFolderProperty, value); }
        }

        public static readonly DependencyProperty BrowseForFolderProperty =
            DependencyProperty.Register("BrowseForFolder", typeof(bool), typeof(FileBrowse),
                                        new UIPropertyMetadata(false));
        #endregion

        #region DependencyProperty - IsLicensed
        /// <summary>
        /// When false, the asterisk label appears and the whole control is disabled, which also
        /// blocks browsing and editing.
        /// </summary>
        public bool IsLicensed
        {
            get { return (bool)GetValue(IsLicensedProperty); }
            set { SetValue(IsLicensedProperty, value); }
        }

        public static readonly DependencyProperty IsLicensedProperty =
        DependencyProperty.Register("IsLicensed", typeof(bool), typeof(FileBrowse),
                                    new UIPropertyMetadata(true,
                                                          (o, args) =>
                                                          {
                                                              FileBrowse ctrl = o as FileBrowse;
                                                              if (ctrl == null)
                                                              {
                                                                  return;
                                                              }

                                                              bool val = (bool)args.NewValue;
                                                              ctrl.lblAsterick.Visibility = val ? Visibility.Collapsed : Visibility.Visible;
                                                              // IsEnabled also disables every child element, so a
                                                              // single assignment covers the text box, buttons and
                                                              // menu.
                                                              ctrl.IsEnabled = val;
                                                          }));
        #endregion

        /// <summary>
        /// Only a full selection is replaced with the full FileName, because the shown text may be
        /// shortened. A partial selection leaves e.Handled false, so normal handling copies just
        /// the selected characters.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Determine if the entire file name is selected or not
            TextBox textBox = sender as TextBox; if (textBox == null) { return; }
            if (textBox.SelectedText == textBox.Text)
            {
                // The entire file name is selected, copy the thing we want which may differ from what is displayed
                Clipboard.SetText(FileName);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a process on the path only if the file exists; an empty name or a missing file
        /// does nothing.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(FileName)) { return; }

            if (File.Exists(FileName))
            {
                Process.Start(FileName);
            }
        }

        /// <summary>
        /// Copies the full path rather than the shortened display text.
        /// </summary>
        private void CopyFilename_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(FileName);
        }

        /// <summary>
        /// The index counts only pattern sections. In "A|*.valmemex|B|*.csv", "csv" gives 2.
        /// </summary>
        private int FindFilterIndex(string filters, string ext)
        {
            // The index is 1-based, and 1 is also what comes back for an empty filter, an empty
            // extension or no match.
            int index = 1;
            if (!string.IsNullOrEmpty(filters) && !string.IsNullOrEmpty(ext))
            {
                // May or may not start with *.
                if (!ext.StartsWith("*."))
                {
                    // Both "csv" and "*.csv" become "*.csv", so callers may pass either form.
                    ext = "*." + ext;
                }

                string[] filterArgs = filters.Split(new char[] { '|' });
                for (int i = 0; i < filterArgs.Length; i++)
                {
                    // We only compare against the odd entries, which hold the extensions
                    if ((i % 2) != 0)
                    {
                        // The match ignores case, so "VALMEMEX" finds "*.valmemex".
                        if (String.Compare(filterArgs[i], ext, true) == 0)
                        {
                            // Found it, return the current index
                            return index;
                        }
                        else
                        {
                            // Counts only pattern sections, so it matches the dialog's FilterIndex
                            // numbering, not positions in the split array.
                            index++;
                        }
                    }
                } //for

                // Didn't find it, reset
                index = 1;
            }
            return index;
        }

        /// <summary>
        /// An empty string when the shim could not be created or reports no folder.
        /// </summary>
        private string GetProjectFolder()
        {
            return TrimbleShim?.ProjectDataFolder ?? string.Empty;
        }

        /// <summary>
        /// Goes through the IsLicensed callback, so the asterisk shows and the control is disabled.
        /// </summary>
        public void SetAsUnlicensed()
        {
            IsLicensed = false;
        }

        /// <summary>
        /// The dialog filter is built in a fixed order: valmemex, other, csv, txt, the current file's
        /// own type, then all files.
        /// </summary>
        private string BuildFilters(string filename)
        {
            // The result is a single dialog filter string of "description|pattern" pairs, or empty
            // when no flag or extension adds an entry.
            string filter = string.Empty;
            string fnExt = string.Empty;   // Just the ext without the *.  filename extension

            if (!string.IsNullOrEmpty(filename))
            {
                // The extension is lowercased so ".VALMEMEX" matches the built-in checks below.
                fnExt = System.IO.Path.GetExtension(filename).ToLower();
            }

            // The known patterns, plus OtherFilter when set, decide whether the file's own type
            // needs a separate entry. For example, "x.dat" with no OtherFilter adds "dat files
            // (*.dat)|*.dat".
            List<string> allFilters = new List<string> { "*.valmemex", "*.csv", "*.txt" };
            if (!string.IsNullOrEmpty(this.OtherFilter))
            {
                allFilters.Add(this.OtherFilter);
            }

            // Build each filter
            List<string> filters = new List<string>();
            // A built-in entry is added when its flag is set or when the current file already has
            // that type, so opening "x.csv" offers CSV even with IncludeCSVExtension off.
            if (this.IncludeVALMEMEXExtension || fnExt == ".valmemex")
            {
                filters.Add("Dalmevik Solution files (*.valmemex)|*.valmemex");
            }
            if (!string.IsNullOrEmpty(this.OtherFilter))
            {
                filters.Add(this.OtherFilter);
            }
            if (this.IncludeCSVExtension || fnExt == ".csv")
            {
                filters.Add("CSV files (*.csv)|*.csv");
            }
            if (this.IncludeTxtExtension || fnExt == ".txt")
            {
                filters.Add("Text files (*.txt)|*.txt");
            }

            // If it is not on the list, add it
            if (!string.IsNullOrEmpty(fnExt) &&
                !allFilters.Any(i => i.Contains("*" + fnExt)))
            {
                // Removes the leading dot: ".dat" gives "dat", which fills all three places in the
                // format.
                string tmp = fnExt.Substring(1);
                filters.Add(string.Format("{0} files (*.{0})|*.{0}", tmp));
            }

            // Added last so the specific filters get the lower indexes that FindFilterIndex
            // returns.
            if (this.IncludeAllFilesExtension)
            {
                filters.Add("All files (*.*)|*.*");
            }

            // Combine the filters and return them
            filter = string.Join("|", filters);
            return filter;
        }

        #region Converters

        /// <summary>
        /// One-way only: turns a full path into a shorter form that fits the text box, using a
        /// pixel-width test.
        /// </summary>
        [ValueConversion(typeof(string), typeof(string))]
        public class FileNameEllipsisConverter : System.Windows.Data.IValueConverter
        {
            /// <summary>
            /// The character limit passed to EllipsisFilenameString together with the pixel fit
            /// test.
            /// </summary>
            private const int m_MaxChar = 250;
            private Typeface m_Typeface = null;
            private TextBox m_Control = null;

            /// <summary>
            /// The typeface is read once here from the box's current font, so later font changes do
            /// not reach the measurements; font size is still read on each measurement.
            /// </summary>
            public FileNameEllipsisConverter(TextBox ctrl)
            {
                m_Control = ctrl;
                if (m_Typeface == null)
                {
                    m_Typeface = new Typeface(m_Control.FontFamily,
                                              m_Control.FontStyle,
                                              m_Control.FontWeight,
                                              m_Control.FontStretch);
                }
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // Any target type other than string throws, so the converter only serves text
                // targets.
                if (targetType != typeof(string)) { throw new System.InvalidOperationException("The target must be a string"); }

                return (value as string).EllipsisFilenameString(m_MaxChar, WillFit);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            private bool WillFit(string text)
            {
                // Adds a 5% margin before comparing widths: text 200 pixels wide needs at least
                // 210 pixels of ActualWidth.
                double textWidthInPixels = MeasureString(text).Width * 1.05;

                return (m_Control.ActualWidth >= textWidthInPixels);
            }

            private Size MeasureString(string text)
            {
                // Uses the box's own DPI, culture, flow direction, typeface and size so the
                // measured width matches what will be drawn; the brush does not affect the width.
                DpiScale dpi = VisualTreeHelper.GetDpi(m_Control);
                FormattedText formattedText = new FormattedText(text,
                                                                    CultureInfo.CurrentUICulture,
                                                                    m_Control.FlowDirection,
                                                                    m_Typeface,
                                                                    m_Control.FontSize,
                                                                    Brushes.Black,
                                                                    dpi.PixelsPerDip);
                return new Size(formattedText.Width, formattedText.Height);
            }
        }
        #endregion


    }

    
} //namespace
