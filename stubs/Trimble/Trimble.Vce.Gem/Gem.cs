// Stand-in for the CAD host's assembly Trimble.Vce.Gem: layer surface categories and the takeoff
// settings that RenteMex reaches through TrimbleShim, kept per project.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Trimble.Vce.Core.Components;
using Trimble.Vce.Data.Construction.Materials;

namespace Trimble.Vce.Gem
{
    public enum LayerSurfaceCategory : uint
    {
        NotAssigned,
        Design,
        Existing,
        Other,
        Unknown,
        Unused,
        Utilities
    }

    public static class LayerSurface
    {
        /// <summary>
        /// The user-attribute key that holds a layer's category, stored as a uint.
        /// </summary>
        public static string LayerAttributeKey = "LayerSurfaceCategory";
    }

    /// <summary>
    /// A project's site improvement materials; adding one gives it its serial in the project.
    /// </summary>
    public class SiteImprovementMaterialCollection : IEnumerable<MaterialBase>
    {
        private readonly Project m_Project;
        private readonly List<MaterialBase> m_Materials = new List<MaterialBase>();

        internal SiteImprovementMaterialCollection(Project project)
        {
            m_Project = project;
        }

        public void Add(MaterialBase material)
        {
            m_Project.Concordance.Add(material);
            m_Materials.Add(material);
        }

        public IEnumerator<MaterialBase> GetEnumerator()
        {
            return m_Materials.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class TakeoffSettings
    {
        private static readonly ConditionalWeakTable<Project, SiteImprovementMaterialCollection> s_Materials = new ConditionalWeakTable<Project, SiteImprovementMaterialCollection>();

        public static SiteImprovementMaterialCollection ProvideSiteImprovementMaterialCollection(Project project)
        {
            return s_Materials.GetValue(project, p => new SiteImprovementMaterialCollection(p));
        }
    }

    /// <summary>
    /// A layer's takeoff record.
    /// </summary>
    public class TakeoffLayerMaterial
    {
        public uint SiteMaterial { get; set; }
        public bool ContainsBoundary { get; set; }
        public bool ContainsSurfaceBoundaries { get; set; }
    }

    public static class TakeoffLayerMaterials
    {
        private static readonly ConditionalWeakTable<Project, Dictionary<uint, TakeoffLayerMaterial>> s_Records = new ConditionalWeakTable<Project, Dictionary<uint, TakeoffLayerMaterial>>();

        /// <summary>
        /// Null when the layer has no record and createIfNeeded is false.
        /// </summary>
        public static TakeoffLayerMaterial GetLayerMaterial(Project project, uint layerSerial, bool createIfNeeded)
        {
            Dictionary<uint, TakeoffLayerMaterial> records = s_Records.GetValue(project, p => new Dictionary<uint, TakeoffLayerMaterial>());
            TakeoffLayerMaterial record;
            if (!records.TryGetValue(layerSerial, out record) && createIfNeeded)
            {
                record = new TakeoffLayerMaterial();
                records.Add(layerSerial, record);
            }
            return record;
        }
    }
}
