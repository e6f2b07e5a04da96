// Stand-in for the CAD host's assembly Trimble.Vce.Data.Construction: the material types that
// RenteMex reaches through TrimbleShim.
using Trimble.Vce.Interfaces.SnapIn;

namespace Trimble.Vce.Data.Construction.Materials
{
    public class MaterialBase : ISnapIn
    {
        public uint SerialNumber { get; set; }
        public string Name { get; set; } = string.Empty;
        public string UserCategory { get; set; } = string.Empty;
    }

    public class TopsoilLandscape : MaterialBase
    {
    }

    public class NonspecificSubgrade : MaterialBase
    {
    }
}
