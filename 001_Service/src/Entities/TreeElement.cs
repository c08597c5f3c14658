/*
 * Holds one tree node: its key, Com and ECom texts, Path, a Leaf flag, the Parent string, and the
 * number, type, branch and department of a document.
 */
namespace QuataVik.Enterpise.Service.Entities
{
    public class TreeElement
    {
        public string TreeId { get; set; }
        public string Key { get; set; }
        public string Com { get; set; }
        public string ECom { get; set; }
        public string Path { get; set; }
        public bool Leaf { get; set; }
        public string Parent { get; set; }
        public int ISN { get; set; }
        public string DocType { get; set; }
        public string Branch { get; set; }
        public string Depart { get; set; }
    }
}
