/*
 * Resolves the host application's types at runtime through reflection and dynamic dispatch, so
 * that one build runs against either the SDK assembly layout or the Vce assembly layout. The
 * constructor reads the static office object, probes for the SDK assembly to set IsSDK, then loads
 * each assembly group and caches the Type objects in properties. Most helpers choose an assembly
 * name from IsSDK and call static members or constructors on the resolved types. CurrentProject is
 * filled lazily by TBCMainWindow or GetCurrentProject, and ConstructionCommandsSettings reads it
 * without filling it, so one of those must run first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace ZaltaLix.Controls {
    internal class TrimbleShim
    {
        // Layer Types
        internal Type LayerType { get; private set; }
        internal Type LayerGroupType { get; private set; }
        internal Type LayerGroupCollectionType { get; private set; }

        // Project Types

        internal Type ProjectType { get; private set; }

        internal Type SnapInAttributeExtensionType { get; private set; }

        internal Type TransactMethodCallType { get; private set; }

        internal Type ModelEventsType { get; private set; }

        internal Type Units_NumericType { get; private set; }
        internal Type GhostTreatmentType { get; private set; }

        // ISnapIn Interfaces
        internal Type ISnapInType { get; private set; }

        internal Type ITransactionCollectorType { get; private set; }
        internal Type DisplayPriorityType { get; private set; }
        internal Type CommandGranularityType { get; private set; }
        internal Type MandatoryContainersType { get; private set; }

        // LayerSurface Types
        internal Type LayerSurfaceCategoryType { get; private set; }

        internal Type LayerSurfaceType { get; private set; }

        // TopsoilLandscape Type
        internal Type TopsoilLandscapeType { get; private set; }

        // NonspecificSubgrade Type
        internal Type NonspecificSubgradeType { get; private set; }

        // MaterialBase Type
        internal Type MaterialBaseType { get; private set; }

        // ConstructionCommandsSettings Type
        internal Type ConstructionCommandsSettingsType { get; private set; }

        // SingleRevolutionMode Type
        internal Type SingleRevolutionModeType { get; private set; }

        /// <summary>
        /// Set once by the constructor, and every later assembly load picks its name from it.
        /// </summary>
        private bool IsSDK { get; set; }

        /// <summary>
        /// Static and shared by all instances, so each new instance overwrites it with the value it
        /// reads.
        /// </summary>
        internal static dynamic TheOffice { get; private set; }

        internal TrimbleShim()
        {
            AssemblyName Name = new AssemblyName("Trimble.Vce.UI.UIManager");
            // Assembly.Load throws if the assembly cannot be resolved, and nothing here catches
            // it, so construction fails outside the host process.
            Assembly assembly = Assembly.Load(Name);
            // GetValue(null) because TheOffice is a static property of the office type.
            TheOffice = assembly.GetType("Trimble.Vce.UI.UIManager.TrimbleOffice").GetProperty("TheOffice").GetValue(null);
            // Any exception from this probe counts as "no SDK", so a load failure of any kind
            // selects the Vce names.
            try
            {
                Assembly.Load(new AssemblyName("Trimble.SDK"));
                IsSDK = true;
            }
            catch
            {
                IsSDK = false;
            }

            // The type names keep the Trimble.Vce namespaces in both layouts, and only the
            // containing assembly changes. Assembly.GetType returns null for an unknown name, so
            // any of these cached properties can be null, and later GetMethod calls on it then
            // throw NullReferenceException.
            Name = new AssemblyName(IsSDK ? "Trimble.Sdk" : "Trimble.Vce.Core");
            assembly = Assembly.Load(Name);
            ModelEventsType = assembly.GetType("Trimble.Vce.Core.ModelEvents");

            // In the Vce layout this is the same assembly as the previous load, and Assembly.Load
            // returns the already loaded assembly.
            Name = new AssemblyName(IsSDK ? "Trimble.Sdk.Core" : "Trimble.Vce.Core");
            assembly = Assembly.Load(Name);
            ProjectType = assembly.GetType("Trimble.Vce.Core.Components.Project");
            LayerType = assembly.GetType("Trimble.Vce.Core.Components.Layer");
            LayerGroupType = assembly.GetType("Trimble.Vce.Core.Components.LayerGroup");
            LayerGroupCollectionType = assembly.GetType("Trimble.Vce.Core.Components.LayerGroupCollection");
            SnapInAttributeExtensionType = assembly.GetType("Trimble.Vce.Core.Components.SnapInAttributeExtension");
            TransactMethodCallType = assembly.GetType("Trimble.Vce.Core.TransactMethodCall");

            Name = new AssemblyName(IsSDK ? "Trimble.Sdk.Interfaces" : "Trimble.Vce.Interfaces");
            assembly = Assembly.Load(Name);
            ISnapInType = assembly.GetType("Trimble.Vce.Interfaces.SnapIn.ISnapIn");
            ITransactionCollectorType = assembly.GetType("Trimble.Vce.Interfaces.Core.ITransactionCollector");
            DisplayPriorityType = assembly.GetType("Trimble.Vce.Graphics.DisplayPriority");
            CommandGranularityType = assembly.GetType("Trimble.Vce.Interfaces.Client.CommandGranularity");
            MandatoryContainersType = assembly.GetType("Trimble.Vce.Interfaces.Client.MandatoryContainers");
            Units_NumericType = assembly.GetType("Trimble.Vce.Interfaces.Units.NumericType");
            GhostTreatmentType = assembly.GetType("Trimble.Vce.Interfaces.Client.GhostTreatment");

            Name = new AssemblyName(IsSDK ? "Trimble.Sdk.Surface" : "Trimble.Vce.Gem");
            assembly = Assembly.Load(Name);
            LayerSurfaceCategoryType = assembly.GetType("Trimble.Vce.Gem.LayerSurfaceCategory");
            LayerSurfaceType = assembly.GetType("Trimble.Vce.Gem.LayerSurface");

            Name = new AssemblyName(IsSDK ? "Trimble.Sdk.Construction" : "Trimble.Vce.Data.Construction");
            assembly = Assembly.Load(Name);
            TopsoilLandscapeType = assembly.GetType("Trimble.Vce.Data.Construction.Materials.TopsoilLandscape");
            NonspecificSubgradeType = assembly.GetType("Trimble.Vce.Data.Construction.Materials.NonspecificSubgrade");
            MaterialBaseType = assembly.GetType("Trimble.Vce.Data.Construction.Materials.MaterialBase");
            ConstructionCommandsSettingsType = assembly.GetType("Trimble.Vce.Data.Construction.Settings.ConstructionCommandsSettings");

            Name = new AssemblyName(IsSDK ? "Trimble.Sdk.Units" : "Trimble.Vce.Units");
            assembly = Assembly.Load(Name);
            SingleRevolutionModeType = assembly.GetType("Trimble.Vce.Units.SingleRevolutionMode");
        }

        // current Project
        internal dynamic CurrentProject { get; private set; }

        // Main TBC Window
        private static dynamic m_TrimbleMainWindow = null;
        internal dynamic TBCMainWindow
        {
            get
            {
                // The cache field is static but CurrentProject belongs to the instance. A second
                // instance finds the window already cached and skips the project assignment, so it
                // must get its project from GetCurrentProject.
                if (m_TrimbleMainWindow == null)
                {
                    // MainWindow is read as an instance property of TheOffice, unlike TheOffice
                    // itself.
                    System.Reflection.PropertyInfo mainWindow = Assembly.Load(new AssemblyName("Trimble.Vce.UI.UIManager")).GetType("Trimble.Vce.UI.UIManager.TrimbleOffice").GetProperty("MainWindow");
                    m_TrimbleMainWindow = mainWindow.GetValue(TheOffice);
                    CurrentProject = TheOffice.VceCoreProject.CurrentProject;
                }
                return m_TrimbleMainWindow;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        internal object GetCurrentProject()
        {
            // Once set, the cached project is returned without asking the host again, so a project
            // opened later is not seen through this path.
            if (CurrentProject != null)
                return CurrentProject;
            // The dynamic access resolves VceCoreProject and CurrentProject at runtime and throws
            // a RuntimeBinderException if either member is absent.
            CurrentProject = TheOffice.VceCoreProject.CurrentProject;
            return CurrentProject;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        internal dynamic GetTBCEnum(Type enumType, string valueName)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name the enum
            // does not define. It returns a boxed value of the host enum type, which reflection
            // calls that require that exact parameter type can accept.
            return Enum.Parse(enumType, valueName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal dynamic GetTBCEnum(Type enumType, int value)
        {
            // Enum.ToObject accepts integers that match no defined member and returns them without
            // error.
            return Enum.ToObject(enumType, value);
        }

        /// <summary>
        /// Resolved on the first FixedSerial call and reused afterwards.
        /// </summary>
        internal Type FixedSerialType;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        internal uint FixedSerial(string field)
        {
            if (FixedSerialType == null)
            {
                Assembly assembly = Assembly.Load(new AssemblyName(IsSDK ? "Trimble.Sdk.Interfaces" : "Trimble.Vce.Core"));
                // The "+" is reflection syntax for a nested type. In the Vce layout FixedSerial is
                // nested inside Project, while in the SDK layout it is a top-level interfaces
                // type.
                FixedSerialType = assembly.GetType(IsSDK ? "Trimble.Vce.Interfaces.Core.ProjectFixedSerial" : "Trimble.Vce.Core.Components.Project+FixedSerial");
            }
            // Reads a public static field by name. An unknown name makes GetField return null and
            // throws NullReferenceException. Convert.ToUInt32 accepts any integral field type but
            // throws OverflowException for a negative value.
            return Convert.ToUInt32(FixedSerialType.GetField(field).GetValue(null));
        }

        internal Color ByBlockColor
        {
            get
            {
                // Unlike FixedSerial, nothing is cached, so every read repeats the load and type
                // lookup.
                Assembly assembly = Assembly.Load(new AssemblyName(IsSDK ? "Trimble.Sdk.Interfaces" : "Trimble.Vce.Interfaces"));
                Type ByBlockType = assembly.GetType("Trimble.Vce.Graphics.ByBlock");
                // The static Color field is unboxed to System.Drawing.Color and throws
                // InvalidCastException if the field holds another type.
                return (Color)ByBlockType.GetField("Color").GetValue(null);
            }
        }

        internal Color ByLayerColor
        {
            get
            {
                Assembly assembly = Assembly.Load(new AssemblyName(IsSDK ? "Trimble.Sdk.Interfaces" : "Trimble.Vce.Interfaces"));
                Type ByLayerType = assembly.GetType("Trimble.Vce.Graphics.ByLayer");
                return (Color)ByLayerType.GetField("Color").GetValue(null);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        internal object GetMaterialSiteManagerDlg()
        {
            // This assembly name is the same in both layouts.
            Assembly assembly = Assembly.Load(new AssemblyName("Trimble.Vce.UI.ConstructionCommands"));
            Type DlgType = assembly.GetType("Trimble.Vce.UI.ConstructionCommands.MaterialSiteManager.MaterialSiteManagerDlg");
            // Uses the parameterless constructor and returns a new dialog on each call.
            return Activator.CreateInstance(DlgType);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="createIfMissing"></param>
        /// <returns></returns>
        internal object LayerGroupCollection(object project, bool createIfMissing)
        {
            // The lookup needs an exact signature of (Project, bool). Invoke ignores its target
            // for a static method, so passing the Type object has no effect.
            return LayerGroupCollectionType.GetMethod("GetLayerGroupCollection", new Type[] { ProjectType, typeof(bool) }).Invoke(LayerGroupCollectionType, new object[] { project, createIfMissing });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="granularity"></param>
        /// <param name="caption"></param>
        internal void AddBeginMark(dynamic project, object granularity, string caption)
        {
            (project.TransactionManager).GetType().GetMethod("AddBeginMark", new Type[] { CommandGranularityType, typeof(string) }).Invoke(project.TransactionManager, new object[] { granularity, caption });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="granularity"></param>
        internal void AddEndMark(dynamic project, object granularity)
        {
            (project.TransactionManager).GetType().GetMethod("AddEndMark", new Type[] { CommandGranularityType }).Invoke(project.TransactionManager, new object[] { granularity });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="collector"></param>
        /// <returns></returns>
        internal object TransactMethodCall(object collector)
        {
            // CreateInstance selects the constructor whose single parameter accepts the runtime
            // type of collector and throws MissingMethodException if none matches.
            return Activator.CreateInstance(TransactMethodCallType, new object[] { collector });
        }

        /// <summary>
        /// A plain cast that throws InvalidCastException on a mismatch. A null argument yields null
        /// for a reference T and throws NullReferenceException for a value-type T.
        /// </summary>
        internal static T Cast<T>(object o)
        {
            return (T)o;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="snapIn"></param>
        /// <returns></returns>
        internal IDictionary<string, object> GetUserAttributes(object snapIn)
        {
            // UserAttributes is looked up by exact parameter type ISnapIn, which suits a static
            // extension method taking the snap-in as its argument, so the Invoke target is
            // ignored. The "as" cast yields null if the result is not that dictionary type.
            return SnapInAttributeExtensionType.GetMethod("UserAttributes", new Type[] { ISnapInType }).Invoke(snapIn, new object[] { snapIn }) as IDictionary<string, object>;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        /// <param name="layer"></param>
        /// <param name="createIfNeeded"></param>
        /// <returns></returns>
        internal object TakeoffLayerMaterials_GetLayerMaterial(object project, uint layer, bool createIfNeeded)
        {
            // The Gem or Surface assembly is loaded again on each call, and the Invoke below
            // passes null because GetLayerMaterial is static.
            Assembly assembly = Assembly.Load(new AssemblyName(IsSDK ? "Trimble.Sdk.Surface" : "Trimble.Vce.Gem"));
            Type TakeoffType = assembly.GetType("Trimble.Vce.Gem.TakeoffLayerMaterials");
            return TakeoffType.GetMethod("GetLayerMaterial", new Type[] { ProjectType, typeof(uint), typeof(bool) }).Invoke(null, new object[] { project, layer, createIfNeeded });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        internal object TakeoffSettings_ProvideSiteImprovementMaterialCollection(object project)
        {
            // Same resolution path as the layer-material helper, and the collection comes from a
            // static method taking only the project.
            Assembly assembly = Assembly.Load(new AssemblyName(IsSDK ? "Trimble.Sdk.Surface" : "Trimble.Vce.Gem"));
            Type SettingsType = assembly.GetType("Trimble.Vce.Gem.TakeoffSettings");
            return SettingsType.GetMethod("ProvideSiteImprovementMaterialCollection", new Type[] { ProjectType }).Invoke(null, new object[] { project });
        }

        internal Type SearchPathType;

        internal string ProjectDataFolder
        {
            get {
                // Resolved on the first read and reused afterwards, like FixedSerialType.
                if (SearchPathType == null)
                {
                    Assembly assembly = Assembly.Load(new AssemblyName(IsSDK ? "Trimble.Sdk.DiskIO" : "Trimble.DiskIO"));
                    SearchPathType = assembly.GetType("Trimble.DiskIO.SearchPath");
                }
                // A static property read, cast to string, which throws InvalidCastException for
                // any other type.
                return (string)SearchPathType.GetProperty("ProjectDataFolder").GetValue(null);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        internal bool MyIs(object obj, Type testType)
        {
            // Lets callers test membership against types known only at runtime, where the "is"
            // operator cannot be written.
            if (obj == null)
                return false;

            Type type = obj.GetType();
            // Walks the base-class chain comparing exact Type objects, so interfaces never match.
            // Example: obj whose class derives from MaterialBase, with testType MaterialBaseType,
            // fails the first comparison, moves to BaseType, which matches, and returns true. The
            // loop ends after System.Object, whose BaseType is null.
            while (!(type == null))
            {
                if (type == testType)
                    return true;
                type = type.BaseType;
            }

            return false;
        }

        internal Type DistanceEditControlType
        {
            get
            {
                // The controls assembly has the same name in both layouts and is loaded again on
                // every read of this property.
                Assembly assembly = Assembly.Load(new AssemblyName("Trimble.Vce.UI.Controls"));
                return assembly.GetType("Trimble.Vce.UI.Controls.Wpf.DistanceEdit");
            }
        }
        internal object DistanceEditControl()
        {
            // Creates a new control through its parameterless constructor on each call, and the
            // factories below follow the same pattern.
            return Activator.CreateInstance(DistanceEditControlType);
        }

        internal Type NumericEditControlType
        {
            get
            {
                Assembly assembly = Assembly.Load(new AssemblyName("Trimble.Vce.UI.Controls"));
                return assembly.GetType("Trimble.Vce.UI.Controls.Wpf.NumericEdit");
            }
        }
        internal object NumericEditControl()
        {
            return Activator.CreateInstance(NumericEditControlType);
        }

        internal Type AngularEditControlType
        {
            get
            {
                Assembly assembly = Assembly.Load(new AssemblyName("Trimble.Vce.UI.Controls"));
                return assembly.GetType("Trimble.Vce.UI.Controls.Wpf.AngularEdit");
            }
        }
        internal object AngularEditControl()
        {
            return Activator.CreateInstance(AngularEditControlType);
        }

        internal Type LayerPickerControlType
        {
            get
            {
                Assembly assembly = Assembly.Load(new AssemblyName("Trimble.Vce.UI.Controls"));
                return assembly.GetType("Trimble.Vce.UI.Controls.Wpf.LayerPicker");
            }
        }
        internal object LayerPickerControl()
        {
            return Activator.CreateInstance(LayerPickerControlType);
        }

        internal Type ColorPickerControlType
        {
            get
            {
                Assembly assembly = Assembly.Load(new AssemblyName("Trimble.Vce.UI.Controls"));
                return assembly.GetType("Trimble.Vce.UI.Controls.Wpf.ColorPicker");
            }
        }
        internal object ColorPickerControl()
        {
            return Activator.CreateInstance(ColorPickerControlType);
        }

        internal Type LineStylePickerControlType
        {
            get
            {
                Assembly assembly = Assembly.Load(new AssemblyName("Trimble.Vce.UI.Controls"));
                return assembly.GetType("Trimble.Vce.UI.Controls.Wpf.LineStylePicker");
            }
        }
        internal object LineStylePickerControl()
        {
            return Activator.CreateInstance(LineStylePickerControlType);
        }

        internal object ConstructionCommandsSettings()
        {
            // Passes CurrentProject, which is still null unless TBCMainWindow or GetCurrentProject
            // has run on this instance.
            return ConstructionCommandsSettingsType.GetMethod("ProvideObject", new Type[] { ProjectType }).Invoke(ConstructionCommandsSettingsType, new object[] { CurrentProject });
        }

        // Trimble Business Center version

        internal Version TBCVersion()
        {
            // Resolved dynamically, and the result converts to Version at runtime, with a
            // RuntimeBinderException if it is not one.
            return TheOffice.ProductInfo.ProductVersion;
        }
    }
}
