// Stand-in for the CAD host's assembly Trimble.Vce.Interfaces: a plain stand-in with only the types
// and members that RenteMex reaches through TrimbleShim.
using System.Drawing;

namespace Trimble.Vce.Interfaces.SnapIn
{
    /// <summary>
    /// An entity of the project; the project's Concordance gives it its serial.
    /// </summary>
    public interface ISnapIn
    {
        uint SerialNumber { get; set; }
    }
}

namespace Trimble.Vce.Interfaces.Core
{
    using Trimble.Vce.Interfaces.Client;

    public interface ITransactionCollector
    {
        void AddBeginMark(CommandGranularity granularity, string caption);
        void AddEndMark(CommandGranularity granularity);
    }
}

namespace Trimble.Vce.Interfaces.Client
{
    public enum CommandGranularity
    {
        Command,
        SubStep
    }

    public enum MandatoryContainers
    {
        LayerCollection,
        LineStyleCollection
    }

    public enum GhostTreatment
    {
        IsExclusionList,
        IsInclusionList
    }
}

namespace Trimble.Vce.Interfaces.Units
{
    public enum NumericType
    {
        Real,
        Integer
    }
}

namespace Trimble.Vce.Graphics
{
    public enum DisplayPriority : byte
    {
        Background,
        Normal,
        Foreground
    }

    /// <summary>
    /// Color.FromName keeps the name of a colour that it does not know, with an ARGB value of 0.
    /// </summary>
    public static class ByLayer
    {
        public static Color Color = Color.FromName("ByLayer");
    }

    public static class ByBlock
    {
        public static Color Color = Color.FromName("ByBlock");
    }
}
