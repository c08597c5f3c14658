/*
 * Holds the database in use as server, database, name and version strings.
 */
namespace QuataVik.Enterpise.Service.Model
{
    public class DbInfo
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
