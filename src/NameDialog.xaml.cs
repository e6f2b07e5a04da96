using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZaltaLix.Controls
{
    /// <summary>
    /// Asks for a name. Characters in IllegalChars cannot be typed, and OK keeps the dialog open
    /// while the name is refused: empty when that is not allowed, or whatever ValidateName says.
    /// </summary>
    public partial class NameDialog : Window
    {
        /// <summary>
        /// Returns the reason a name is refused, or an empty string when it is valid.
        /// </summary>
        public delegate string ValidateNameDelegate(string name);

        private readonly bool m_AllowEmpty;

        public NameDialog(string name, bool allowEmpty)
        {
            InitializeComponent();

            m_AllowEmpty = allowEmpty;
            txtName.Text = name ?? string.Empty;
            txtName.SelectAll();
            txtName.Focus();
        }

        /// <summary>
        /// The prompt shown above the name.
        /// </summary>
        public string Label
        {
            get { return lblName.Content as string; }
            set { lblName.Content = value; }
        }

        public List<char> IllegalChars { get; set; } = new List<char>();

        public ValidateNameDelegate ValidateName { get; set; }

        public string DuplicateNameErrorMessage { get; set; }

        /// <summary>
        /// The entered name, trimmed; set when OK is accepted.
        /// </summary>
        public new string Name { get; private set; }

        private void txtName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handling the input refuses it, so the character never reaches the box.
            e.Handled = e.Text.Any(ch => IllegalChars.Contains(ch));
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text.Trim();
            if (!m_AllowEmpty && name.Length == 0)
            {
                MessageBox.Show(this, "Please enter a name.", Title);
                return;
            }

            string error = ValidateName?.Invoke(name);
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(this, error, Title);
                return;
            }

            Name = name;
            DialogResult = true;
        }
    }
}
