using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Trimble.Vce.Core.Components;
using Trimble.Vce.Data.Construction.Materials;
using Trimble.Vce.Gem;
using Trimble.Vce.Interfaces.Client;
using Trimble.Vce.UI.UIManager;
using ZaltaLix.Controls;

namespace RenteMex.Example
{
    /// <summary>
    /// Shows the library's controls against the host's stand-in in stubs/Trimble.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment; without it, creating the Application throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            FillProject(TrimbleOffice.TheOffice.VceCoreProject.CurrentProject);

            Button editText = new Button { Content = "Edit text...", Margin = new Thickness(0, 10, 0, 0) };
            editText.Click += (s, e) => EditText();

            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new Label { Content = "Layer:" });
            panel.Children.Add(new LayerControl());
            panel.Children.Add(new Label { Content = "Layer group:" });
            panel.Children.Add(new LayerGroupControl());
            panel.Children.Add(new FileBrowse { Title = "Settings file:", IncludeVALMEMEXExtension = true, IncludeCSVExtension = true });
            panel.Children.Add(new Label { Content = "Colour:" });
            panel.Children.Add(new VALMEMEXPopupColorEdit());
            panel.Children.Add(editText);

            // The width stays at 500, and the height follows the panel; Run returns only when the
            // window closes.
            app.Run(new Window { Title = "RenteMex example", Width = 500, SizeToContent = SizeToContent.Height, Content = panel });
        }

        // The host's part: a project with a few layers, one of them a design surface, a layer group
        // and two site materials.
        private static void FillProject(Project project)
        {
            // With LayerCollection, GetMemberContainer returns the layer container, so the cast
            // holds. The project already has layer "0" at serial 1 and "Solid" at serial 2, so
            // these layers get serials 3, 4 and 5.
            MemberContainer<Layer> layers = (MemberContainer<Layer>)project.GetMemberContainer(MandatoryContainers.LayerCollection);
            layers.Add(typeof(Layer)).Name = "Roads";
            layers.Add(typeof(Layer)).Name = "Utilities";
            Layer surface = layers.Add(typeof(Layer));
            surface.Name = "Design surface";
            surface.DefaultColor = Color.Green;
            // The value is stored as a uint, which is what the key holds; Design is 1.
            surface.UserAttributes()[LayerSurface.LayerAttributeKey] = (uint)LayerSurfaceCategory.Design;

            // With true, the collection is created on first call, because a new project has none;
            // with false, this would be null and Add would throw. "Survey" gets serial 6.
            LayerGroupCollection.GetLayerGroupCollection(project, true).Add(typeof(LayerGroup)).Name = "Survey";

            // The same collection comes back for this project on each call; Gravel and Asphalt get
            // serials 7 and 8, and Gravel keeps an empty UserCategory.
            SiteImprovementMaterialCollection materials = TakeoffSettings.ProvideSiteImprovementMaterialCollection(project);
            materials.Add(new MaterialBase { Name = "Gravel" });
            materials.Add(new MaterialBase { Name = "Asphalt", UserCategory = "Paving" });
        }

        private static void EditText()
        {
            // The starting text uses the keys, while Groups below lists the codes by their values.
            List<DictionaryEntry> codes = new List<DictionaryEntry>
            {
                new DictionaryEntry("{LAYER}", "Layer name"),
                new DictionaryEntry("{ELEV}", "Elevation"),
                new DictionaryEntry("{STATION}", "Station")
            };
            TextCodeEditor editor = new TextCodeEditor("Layer {LAYER} at {ELEV}", codes, true);
            editor.Groups(new Dictionary<string, List<string>>
            {
                { "Layer", new List<string> { "Layer name" } },
                { "Alignment", new List<string> { "Elevation", "Station" } }
            });
            // ShowDialog gives a bool?, so a cancelled or closed dialog (false or null) shows
            // nothing.
            if (editor.ShowDialog() == true)
                MessageBox.Show(editor.Text, "RenteMex example");
        }
    }
}
