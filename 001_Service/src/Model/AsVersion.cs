/*
 * Holds a version in three parts, built from a System.Version's Major, Minor and Build, so
 * Revision is dropped.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public class AsVersion
    {
        public int Generation { get; set; }
        public int Version { get; set; }
        public int Patch { get; set; }

        public AsVersion()
        {
        }

        public AsVersion(System.Version version)
        {
            Generation = version.Major;
            Version = version.Minor;
            Patch = version.Build;
        }
    }
}
