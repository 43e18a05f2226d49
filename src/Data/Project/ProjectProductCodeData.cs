/*
 * Settable counterpart of ProductCodeData with the same four XML attributes, which a serializer
 * fills after construction; an attribute missing from the element leaves its property null.
 */
using System.Xml.Serialization;
using RenvaRen.Data.ProductCode;

namespace RenvaRen.Data.Project
{
    [XmlType("element")]
    class ProjectProductCodeData
    {
        [XmlAttribute(AttributeName = "booktype")]
        public string Booktype { get; set; }

        [XmlAttribute(AttributeName = "size")]
        public string Size { get; set; }

        [XmlAttribute(AttributeName = "page")]
        public string Page { get; set; }

        [XmlAttribute(AttributeName = "finish")]
        public string Finish { get; set; }
    }
}
