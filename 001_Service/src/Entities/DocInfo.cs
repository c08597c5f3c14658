/*
 * Holds a document's creator SUID, creation date, TS bytes, state and NextTrans as settable
 * properties.
 */
using System;

namespace QuataVik.Enterpise.Service.Entities
{
    public class DocInfo
    {
        public short CreatorSUID { get; set; }
        public DateTime CreationDate { get; set; }
        public byte[] TS { get; set; }
        public short State { get; set; }
        public int NextTrans { get; set; }
    }
}
