// Stand-in for the CAD host's assembly Trimble.Vce.Units: TrimbleShim only looks this enum up.
namespace Trimble.Vce.Units
{
    public enum SingleRevolutionMode
    {
        ZeroToFullCircle,
        HalfCircleEitherWay
    }
}
