// Stand-in for the CAD host's assembly Trimble.Vce.UI.UIManager: the office with its main window,
// current project and product version. Nothing here needs a display until the window's Form is read.
using System;
using System.Windows.Forms;
using Trimble.Vce.Core.Components;

namespace Trimble.Vce.UI.UIManager
{
    public class TrimbleOffice
    {
        private static TrimbleOffice s_TheOffice;

        public static TrimbleOffice TheOffice
        {
            get { return s_TheOffice ?? (s_TheOffice = new TrimbleOffice()); }
        }

        public MainWindow MainWindow { get; } = new MainWindow();
        public VceCoreProject VceCoreProject { get; } = new VceCoreProject();
        public ProductInfo ProductInfo { get; } = new ProductInfo();
    }

    public class VceCoreProject
    {
        public Project CurrentProject { get; set; } = new Project();
    }

    public class ProductInfo
    {
        public Version ProductVersion { get; set; } = new Version(5, 80);
    }

    public class MainWindow
    {
        private Form m_Form;

        /// <summary>
        /// Created on first read, so that the office can be used headless.
        /// </summary>
        public Form Form
        {
            get { return m_Form ?? (m_Form = new Form()); }
        }

        public AppViewManager AppViewManager { get; } = new AppViewManager();

        /// <summary>
        /// The host's help is not part of the stand-in.
        /// </summary>
        public void SetHelpTopic(string topic)
        {
        }
    }

    public class AppViewManager
    {
        /// <summary>
        /// Null when no view is open.
        /// </summary>
        public View ActiveView { get; set; }
    }

    public class View
    {
        /// <summary>
        /// The serial of the view's ViewFilter entity.
        /// </summary>
        public uint ViewFilter { get; set; }
    }
}
