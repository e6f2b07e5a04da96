// Stand-in for the CAD host's assembly Trimble.DiskIO: where the host keeps project data.
using System;

namespace Trimble.DiskIO
{
    public static class SearchPath
    {
        public static string ProjectDataFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }
}
