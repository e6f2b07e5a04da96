using System;
using System.Linq;
using System.Reflection;
using Xunit;
using ZaltaLix.Controls;

namespace RenteMex.Tests
{
    /// <summary>
    /// TrimbleShim against the host's stand-in in stubs/Trimble.
    /// </summary>
    public class TrimbleShimTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh shim.
        /// </summary>
        private readonly TrimbleShim m_Shim = new TrimbleShim();

        [Fact]
        public void Shim_ReachesTheHost()
        {
            dynamic office = TrimbleShim.TheOffice;

            // The main window's first lookup also captures the current project.
            Assert.Same(office.MainWindow, m_Shim.TBCMainWindow);
            Assert.Same(office.VceCoreProject.CurrentProject, m_Shim.CurrentProject);
            // Assert.Same checks reference identity, so both routes must return the very same
            // project object.
            Assert.Same(office.VceCoreProject.CurrentProject, m_Shim.GetCurrentProject());
            Assert.Equal(office.ProductInfo.ProductVersion, m_Shim.TBCVersion());

            dynamic project = m_Shim.GetCurrentProject();
            // LayerZero should be serial 1, the first entity the project constructor adds.
            Assert.Equal("0", project.Concordance.Lookup(m_Shim.FixedSerial("LayerZero")).Name);
        }

        [Fact]
        public void NewLayerGroup_IsListedUnderItsName()
        {
            // Made as LayerGroupControl does it: the collection on Loaded, the group on New.
            object project = m_Shim.GetCurrentProject();
            // Created here, so the later calls with false return this collection instead of null.
            m_Shim.LayerGroupCollection(project, true);

            object subStep = m_Shim.GetTBCEnum(m_Shim.CommandGranularityType, "SubStep");
            m_Shim.AddBeginMark(project, subStep, "New Layer Group");
            // The transaction snapshots every entity's state when it is built, so it must exist
            // before the group is added.
            using (IDisposable mark = (IDisposable)m_Shim.TransactMethodCall(((dynamic)project).TransactionManager))
            {
                dynamic group = ((dynamic)m_Shim.LayerGroupCollection(project, false)).Add(m_Shim.LayerGroupType);
                // The group's serial is absent from the snapshot, so Commit raises EntityEdited
                // for it.
                group.Name = "Kerbs";
                ((dynamic)mark).Commit();
            }
            m_Shim.AddEndMark(project, subStep);

            dynamic groups = m_Shim.LayerGroupCollection(project, false);
            Assert.Contains("Kerbs", ((System.Collections.IEnumerable)groups).Cast<dynamic>().Select(g => (string)g.Name));
        }

        [Fact]
        public void MyIs_WalksTheBaseClassChain()
        {
            // TopsoilLandscape derives from MaterialBase, so the check must walk up the base-class
            // chain; Layer is unrelated, and null gives false rather than throwing.
            object topsoil = Activator.CreateInstance(m_Shim.TopsoilLandscapeType);
            Assert.True(m_Shim.MyIs(topsoil, m_Shim.MaterialBaseType));
            Assert.False(m_Shim.MyIs(Activator.CreateInstance(m_Shim.LayerType), m_Shim.MaterialBaseType));
            Assert.False(m_Shim.MyIs(null, m_Shim.MaterialBaseType));
        }

        [Fact]
        public void GetTBCEnum_GivesTheHostsEnumValue()
        {
            object design = m_Shim.GetTBCEnum(m_Shim.LayerSurfaceCategoryType, "Design");
            Assert.Equal("Design", design.ToString());
            Assert.IsType(m_Shim.LayerSurfaceCategoryType, design);
            // "Roads" names no category, so the lookup by name must throw.
            Assert.Throws<ArgumentException>(() => m_Shim.GetTBCEnum(m_Shim.LayerSurfaceCategoryType, "Roads"));

            // By number, as the new-layer dialog sets a layer's display priority.
            object normal = m_Shim.GetTBCEnum(m_Shim.DisplayPriorityType, "Normal");
            // Normal is 1 in the byte-based DisplayPriority; looking up 1 must give the same boxed
            // value.
            Assert.Equal(normal, (object)m_Shim.GetTBCEnum(m_Shim.DisplayPriorityType, Convert.ToInt32(normal)));
        }

        [Fact]
        public void SurfaceCategory_StoredInUserAttributes_IsReadBack()
        {
            // The new-layer dialog writes the category; LayerControl's category filter reads it.
            dynamic layers = ((dynamic)m_Shim.GetCurrentProject()).GetMemberContainer(m_Shim.GetTBCEnum(m_Shim.MandatoryContainersType, "LayerCollection"));
            object layer = layers.Add(m_Shim.LayerType);
            // The key is a public static field, so it is read by reflection.
            string key = (string)m_Shim.LayerSurfaceType.GetField("LayerAttributeKey", BindingFlags.Static | BindingFlags.Public).GetValue(null);
            // Unboxing to uint works because the enum's underlying type is uint.
            uint design = (uint)m_Shim.GetTBCEnum(m_Shim.LayerSurfaceCategoryType, "Design");

            m_Shim.GetUserAttributes(layer)[key] = design;

            // The read-back succeeds only if both calls reach the same dictionary for this layer.
            Assert.Equal(design, (uint)m_Shim.GetUserAttributes(layer)[key]);
        }
    }
}
