namespace RenteMex
{
    /// <summary>
    /// Interaction logic for Test.xaml
    /// </summary>
    public partial class Test
    {
        /// <summary>
        /// Base class UserControl comes from the partial generated from Test.xaml.
        /// </summary>
        public Test()
        {
            // Loads the empty XAML layout, so the control starts with no content.
            InitializeComponent();
        }
    }
}
