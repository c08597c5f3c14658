/*
 * String-backed enumeration of document type codes: each static instance passes its code to
 * StringEnumeration, and the private constructor keeps other code from creating new values.
 */
using QuataVik.Enterpise.Service.Utils;

namespace QuataVik.Enterpise.Service.Entities.Enums
{
    public class DocType : StringEnumeration<DocType>
    {
        DocType(string value) : base(value) { }
        public static readonly DocType PurchaseRequest = new DocType("PurchReq");
        public static readonly DocType InternalRequest = new DocType("IODemReq");
        public static readonly DocType PurchaseOrder = new DocType("SOOrder");
        public static readonly DocType Contract = new DocType("CnCont");
        public static readonly DocType RecTaxAc = new DocType("RecTaxAc");
        public static readonly DocType VacAppl = new DocType("VacAppl");
        public static readonly DocType Undefined = new DocType("");
    }
}
