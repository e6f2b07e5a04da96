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
        private void BuildSiteIList(uint beingDeleted = 0)
        {
            // Clearing the source first lets the list be rebuilt from scratch, as when a material
            // is being deleted.
            ctrlCBSiteMaterial.ItemsSource = null;
            var siteMaterials = TrimbleShim.TakeoffSettings_ProvideSiteImprovementMaterialCollection(m_Project);
            var xxx = new List<DictionaryEntry>();
            var be = new DictionaryEntry(0u, "None");
            xxx.Add(be);
            var bystr = "User";
            foreach (var ims in siteMaterials)
            {
                // Skips the material whose serial equals beingDeleted, so it is left out of the
                // list while its deletion is pending; the default 0 matches only the "None" key.
                if (ims.SerialNumber != beingDeleted)
                {
                    // Only base materials are listed, leaving out topsoil/landscape and
                    // nonspecific subgrade ones.
                    if(!TrimbleShim.MyIs(ims, TrimbleShim.TopsoilLandscapeType)
                        && !TrimbleShim.MyIs(ims, TrimbleShim.NonspecificSubgradeType)
                        && TrimbleShim.MyIs(ims, TrimbleShim.MaterialBaseType))
                    {
                        var category = ims;
                        // A material with an empty UserCategory is shown under "User", e.g. "User:
                        // Gravel".
                        var categoryName = bystr;
                        if (category.UserCategory.Length != 0)
                        {
                            categoryName = category.UserCategory;
                        }
                        string a1 = categoryName + ": " + category.Name;
                        be = new DictionaryEntry(ims.SerialNumber, a1);
                        xxx.Add(be);
                    }
                }
            }
            if (xxx.Count > 0)
            {
                xxx.Sort(delegate (DictionaryEntry a, DictionaryEntry b)
                {
                    // Key 0 ("None") always sorts first; the rest sort by their "category: name"
                    // text.
                    if ((uint)a.Key == 0)
                        return -1;
                    else if ((uint)b.Key == 0)
                        return 1;
                    else
                        return string.Compare(a.Value as String, b.Value as String);
                });
            }
            if (xxx.Count > 0)
            {
                ctrlCBSiteMaterial.ItemsSource = xxx;
                // Selects "None" by default; xxx always holds at least that entry, so both count
                // checks pass.
                ctrlCBSiteMaterial.SelectedValue = 0u;
            }
        }


        ///<summary>category changed, containsBoundary needs changing</summary>
        private void Category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool isEnabled = false;
            int selectedCategory = Convert.ToInt32(ctrlCBCategory.SelectedValue);
            // Boundary options are enabled for any surface category except NotAssigned, Unknown
            // and Unused.
            if (selectedCategory != Convert.ToInt32(TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "NotAssigned")) &&
                selectedCategory != Convert.ToInt32(TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unknown")) &&
                selectedCategory != Convert.ToInt32(TrimbleShim.GetTBCEnum(TrimbleShim.LayerSurfaceCategoryType, "Unused")))
            {
                isEnabled = true;
            }
            ctrlContainsBoundary.IsEnabled = isEnabled;
            ctrlContainsSurfaceBoundaries.IsEnabled = isEnabled;
        }
    }
}
