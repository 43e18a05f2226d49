/*
 * Maps a product_code root element to a list of its element children, in document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace RenvaRen.Data.Project
{
    [XmlRoot("product_code")]
    class ProjectProductCode
    {
        [XmlElement("element")]
        public List<ProjectProductCodeData> ProductCode { get; set; }
    }
}
