/*
 * Holds one product code as four strings (booktype, size, page and finish), each mapped to a
 * same-named attribute of an XML element named element; the values are fixed once the constructor
 * sets them.
 */
using System.Xml.Serialization;

namespace RenvaRen.Data.ProductCode
{
    [XmlType("element")]
    class ProductCodeData
    {   
        [XmlAttribute(AttributeName = "booktype")]
        public string Booktype { get; }

        [XmlAttribute(AttributeName = "size")]
        public string Size { get; }

        [XmlAttribute(AttributeName = "page")]
        public string Page { get; }

        [XmlAttribute(AttributeName = "finish")]
        public string Finish { get; }

        /// <summary>
        /// Stores each argument unchanged; null or empty strings are accepted, since nothing is
        /// checked.
        /// </summary>
        public ProductCodeData(string booktype, string size, string page, string finish)
        {
            this.Booktype = booktype;
            this.Size = size;
            this.Page = page;
            this.Finish = finish;
        }
    }
}
