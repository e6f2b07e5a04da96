/*
 * Builds the choices and enabled states for the new-layer window's site material combo box and
 * boundary check boxes. BuildSiteMaterialList fills the combo with a "None" entry plus qualifying
 * project materials, sorted by label. Category_SelectionChanged enables the two boundary check
 * boxes only for assigned surface categories.
 */
namespace ZaltaLix.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NewLayer.xaml
    /// </summary>
    public partial class NewLayer : Window
    {
        /// <summary>Populate Site Material combo box</summary>
        private void BuildSiteMaterialList(uint beingDeleted = 0)
        {
            // Detaches the previous list before a new one is built and assigned.
            ctrlCBSiteMaterial.ItemsSource = null;
            var siteMaterials = TrimbleShim.TakeoffSettings_ProvideSiteImprovementMaterialCollection(m_Project);
            var items = new List<DictionaryEntry>();
            // Key 0u marks "None"; the sort below and the default SelectedValue both rely on this
            // key.
            var entry = new DictionaryEntry(0u, "None");
            items.Add(entry);
            foreach (var material in siteMaterials)
            {
                // Skips the material whose serial number equals beingDeleted; with the default 0,
                // only a material with serial 0 would be skipped.
                if (material.SerialNumber != beingDeleted)
                {
                    // Keeps base materials only, excluding the topsoil-landscape and
                    // nonspecific-subgrade types.
                    if(!TrimbleShim.MyIs(material, TrimbleShim.TopsoilLandscapeType)
                        && !TrimbleShim.MyIs(material, TrimbleShim.NonspecificSubgradeType)
                        && TrimbleShim.MyIs(material, TrimbleShim.MaterialBaseType))
                    {
                        // An empty UserCategory falls back to "User", so a material "Gravel" with
                        // no category is shown as "User: Gravel".
                        var categoryName = "User";
                        if (material.UserCategory.Length != 0)
                        {
                            categoryName = material.UserCategory;
                        }
                        entry = new DictionaryEntry(material.SerialNumber, categoryName + ": " + material.Name);
                        items.Add(entry);
                    }
                }
            }
            if (items.Count > 0)
            {
                // Pins the "None" entry first and orders the rest by their "category: name" text.
                items.Sort(delegate (DictionaryEntry a, DictionaryEntry b)
                {
                    if ((uint)a.Key == 0)
                        return -1;
                    else if ((uint)b.Key == 0)
                        return 1;
                    else
                        return string.Compare(a.Value as String, b.Value as String);
                });
            }
            if (items.Count > 0)
            {
                ctrlCBSiteMaterial.ItemsSource = items;
                // Selects "None" by default; items always holds at least that entry, so both count
                // checks pass.
                ctrlCBSiteMaterial.SelectedValue = 0u;
            }
        }


        ///<summary>category changed, containsBoundary needs changing</summary>
        private void Category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool isEnabled = false;
            int selectedCategory = Convert.ToInt32(ctrlCBCategory.SelectedValue);
            // Category values are compared as integers against the converted enum members.
            if (selectedCategory != Convert.ToInt32(TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "NotAssigned")) &&
                selectedCategory != Convert.ToInt32(TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unknown")) &&
                selectedCategory != Convert.ToInt32(TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unused")))
            {
                isEnabled = true;
            }
            // Both check boxes always share the same enabled state.
            ctrlContainsBoundary.IsEnabled = isEnabled;
            ctrlContainsSurfaceBoundaries.IsEnabled = isEnabled;
        }
    }
}
