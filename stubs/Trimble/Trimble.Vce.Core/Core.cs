// Stand-in for the CAD host's assembly Trimble.Vce.Core: a plain project model with only the types and
// members that RenteMex reaches through TrimbleShim. A project starts with layer "0" and the line style
// "Solid"; callers add the rest.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using Trimble.Vce.Core.Components;
using Trimble.Vce.Graphics;
using Trimble.Vce.Interfaces.Client;
using Trimble.Vce.Interfaces.Core;
using Trimble.Vce.Interfaces.SnapIn;

namespace Trimble.Vce.Core
{
    public class ModelEventArgs : EventArgs
    {
        public ModelEventArgs(Project project, uint entitySerialNumber)
        {
            Project = project;
            EntitySerialNumber = entitySerialNumber;
        }

        public Project Project { get; private set; }
        public uint EntitySerialNumber { get; private set; }
    }

    public static class ModelEvents
    {
        public static event EventHandler<ModelEventArgs> EntityEdited;
        // The stand-in deletes nothing, so nothing raises this.
#pragma warning disable 0067
        public static event EventHandler<ModelEventArgs> EntityDeleting;
#pragma warning restore 0067

        internal static void RaiseEntityEdited(Project project, uint serial)
        {
            EntityEdited?.Invoke(null, new ModelEventArgs(project, serial));
        }
    }

    /// <summary>
    /// The undo marks are the host's own history, which the stand-in does not keep.
    /// </summary>
    public class TransactionManager : ITransactionCollector
    {
        internal TransactionManager(Project project)
        {
            Project = project;
        }

        internal Project Project { get; private set; }

        public void AddBeginMark(CommandGranularity granularity, string caption)
        {
        }

        public void AddEndMark(CommandGranularity granularity)
        {
        }
    }

    /// <summary>
    /// Commit raises EntityEdited for each entity added or changed since the transaction began.
    /// </summary>
    public class TransactMethodCall : IDisposable
    {
        private readonly Project m_Project;
        private readonly Dictionary<uint, string> m_Before;

        public TransactMethodCall(ITransactionCollector collector)
        {
            m_Project = ((TransactionManager)collector).Project;
            m_Before = m_Project.Concordance.Entities.ToDictionary(e => e.SerialNumber, State);
        }

        public void Commit()
        {
            foreach (ISnapIn entity in m_Project.Concordance.Entities.ToList())
            {
                string before;
                if (!m_Before.TryGetValue(entity.SerialNumber, out before) || before != State(entity))
                    ModelEvents.RaiseEntityEdited(m_Project, entity.SerialNumber);
            }
        }

        public void Dispose()
        {
        }

        // An entity's state is its property values and its user attributes.
        private static string State(ISnapIn entity)
        {
            IEnumerable<object> values = entity.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => p.GetValue(entity));
            return string.Join("|", values.Concat(entity.UserAttributes().Select(a => (object)a)));
        }
    }
}

namespace Trimble.Vce.Core.Components
{
    public class Project
    {
        public static class FixedSerial
        {
            public static readonly uint LayerZero = 1;
            public static readonly uint SolidLineStyle = 2;
        }

        private readonly MemberContainer<Layer> m_Layers;
        private readonly MemberContainer<LineStyle> m_LineStyles;

        public Project()
        {
            Concordance = new Concordance();
            TransactionManager = new TransactionManager(this);
            m_Layers = new MemberContainer<Layer>(this);
            m_LineStyles = new MemberContainer<LineStyle>(this);
            // The first two serials are the fixed ones.
            m_Layers.Add(typeof(Layer)).Name = "0";
            m_LineStyles.Add(typeof(LineStyle)).Name = "Solid";
        }

        public Concordance Concordance { get; private set; }

        public ITransactionCollector TransactionManager { get; private set; }

        public object GetMemberContainer(MandatoryContainers container)
        {
            return container == MandatoryContainers.LayerCollection ? (object)m_Layers : m_LineStyles;
        }

        internal LayerGroupCollection LayerGroups { get; set; }
    }

    /// <summary>
    /// Every entity of the project by serial.
    /// </summary>
    public class Concordance
    {
        private readonly Dictionary<uint, ISnapIn> m_Entities = new Dictionary<uint, ISnapIn>();
        private uint m_LastSerial;

        public ISnapIn Lookup(uint serial)
        {
            ISnapIn entity;
            return m_Entities.TryGetValue(serial, out entity) ? entity : null;
        }

        /// <summary>
        /// Gives the entity the next serial, so that Lookup finds it.
        /// </summary>
        public void Add(ISnapIn entity)
        {
            entity.SerialNumber = ++m_LastSerial;
            m_Entities.Add(entity.SerialNumber, entity);
        }

        internal IEnumerable<ISnapIn> Entities
        {
            get { return m_Entities.Values; }
        }
    }

    public class MemberContainer<T> : IEnumerable<T> where T : class, ISnapIn
    {
        private readonly Project m_Project;
        private readonly List<T> m_Members = new List<T>();

        internal MemberContainer(Project project)
        {
            m_Project = project;
        }

        public T Lookup(uint serial)
        {
            return m_Members.FirstOrDefault(m => m.SerialNumber == serial);
        }

        /// <summary>
        /// Creates a member of the given type with a new serial.
        /// </summary>
        public T Add(Type type)
        {
            T member = (T)Activator.CreateInstance(type);
            m_Project.Concordance.Add(member);
            m_Members.Add(member);
            return member;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_Members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class LayerGroupCollection : MemberContainer<LayerGroup>
    {
        private LayerGroupCollection(Project project) : base(project)
        {
        }

        /// <summary>
        /// Null when the project has none and createIfMissing is false.
        /// </summary>
        public static LayerGroupCollection GetLayerGroupCollection(Project project, bool createIfMissing)
        {
            if (project.LayerGroups == null && createIfMissing)
                project.LayerGroups = new LayerGroupCollection(project);
            return project.LayerGroups;
        }

        public bool isUniqueName(string name)
        {
            return !this.Any(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Layer : ISnapIn
    {
        public uint SerialNumber { get; set; }
        public string Name { get; set; } = string.Empty;
        public Color DefaultColor { get; set; } = Color.Black;
        public uint LineStyle { get; set; } = Project.FixedSerial.SolidLineStyle;
        /// <summary>Hundredths of a millimetre.</summary>
        public uint LineWeight { get; set; }
        public DisplayPriority DisplayPriority { get; set; } = DisplayPriority.Normal;
    }

    public class LayerGroup : ISnapIn
    {
        public uint SerialNumber { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public class LineStyle : ISnapIn
    {
        public uint SerialNumber { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Decides which layers a view shows: with IsInclusionList only those marked visible in
    /// LayerOverrides, otherwise all but those marked hidden.
    /// </summary>
    public class ViewFilter : ISnapIn
    {
        public uint SerialNumber { get; set; }
        public GhostTreatment GhostTreatment { get; set; }
        public List<LayerOverride> LayerOverrides { get; } = new List<LayerOverride>();
    }

    public class LayerOverride
    {
        public uint LayerSerial { get; set; }
        public bool Visible { get; set; }
    }

    public static class SnapInAttributeExtension
    {
        private static readonly ConditionalWeakTable<ISnapIn, Dictionary<string, object>> s_Attributes = new ConditionalWeakTable<ISnapIn, Dictionary<string, object>>();

        /// <summary>
        /// The entity's own attributes: the same dictionary on every call.
        /// </summary>
        public static IDictionary<string, object> UserAttributes(this ISnapIn snapIn)
        {
            return s_Attributes.GetValue(snapIn, s => new Dictionary<string, object>());
        }
    }
}
