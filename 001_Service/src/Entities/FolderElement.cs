/*
 * Holds one folder entry: folder id, status, key, Com and ECom texts, spec, and the type, number,
 * branch and department of a document.
 */
namespace QuataVik.Enterpise.Service.Entities
{
    public class FolderElement
    {
        public string FolderID { get; set; }
        public string Status { get; set; }
        public string Key { get; set; }
        public string Com { get; set; }
        public string ECom { get; set; }
        public string Spec { get; set; }
        public string DocType { get; set; }
        public int DocISN { get; set; }
        public string Branch { get; set; }
        public string Department { get; set; }
    }
}
