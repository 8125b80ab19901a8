/*
 * Represents one update entry parsed from the version XML. GetUpdateEntity loads the text into an
 * XmlDocument and finds the first Update element directly under the root. It copies that element's
 * Name, Product (GenericName, ReleaseData), Version, FilesManifest and Description text lines into
 * a new instance. The constructor creates Product and Description up front, so callers can read
 * them without null checks even when the XML lacks those elements. Parse errors are swallowed,
 * leaving whatever fields were filled before the failure.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 更新单元类 
    /// </summary>
    internal class UpdateUnitEntity
    {
        internal string Name { get; set; }
        internal ProductInfoEntity Product { get; set; }
        internal string Version { get; set; }
        internal string FilesManifest { get; set; }
        internal List<string> Description { get; set; }
        internal UpdateUnitEntity()
        {
            this.Product = new ProductInfoEntity();
            this.Description = new List<string>();
        }
        internal static UpdateUnitEntity GetUpdateEntity(string xmlData)
        {
            UpdateUnitEntity updateEty = new UpdateUnitEntity();
            try
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // With XmlResolver set to null, the parser does not fetch external DTDs or
                // entities that the downloaded XML refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlData);
                // Only the root's direct children are scanned, and element names are compared
                // case-sensitively, so an Update element nested deeper or spelled differently is
                // not found.
                foreach (System.Xml.XmlNode zUpdateNode in xmlDoc.DocumentElement)
                {
                    if (zUpdateNode.Name == "Update")
                    {
                        foreach (System.Xml.XmlNode zNode in zUpdateNode.ChildNodes)
                        {
                            // Repeated child elements overwrite earlier ones, so the last Name,
                            // Version or FilesManifest wins; Description lines instead accumulate.
                            if (zNode.Name == "Name") { updateEty.Name = zNode.InnerText; }
                            else if (zNode.Name == "Product")
                            {
                                foreach (System.Xml.XmlNode zNode1 in zNode.ChildNodes)
                                {
                                    if (zNode1.Name == "GenericName") { updateEty.Product.GenericName = zNode1.InnerText; }
                                    else if (zNode1.Name == "ReleaseData") { updateEty.Product.ReleaseData = zNode1.InnerText.ToDateTimeEx(); }
                                }
                            }
                            else if (zNode.Name == "Version") { updateEty.Version = zNode.InnerText; }
                            else if (zNode.Name == "FilesManifest") { updateEty.FilesManifest = zNode.InnerText; }
                            else if (zNode.Name == "Description")
                            {
                                foreach (System.Xml.XmlNode zNode1 in zNode.ChildNodes)
                                {
                                    if (zNode1.Name == "TextLine")
                                    {
                                        // Lines are trimmed, whitespace-only lines are dropped,
                                        // and the rest keep their document order.
                                        string tText = zNode1.InnerText.Trim();
                                        if (!string.IsNullOrEmpty(tText)) { updateEty.Description.Add(tText); }
                                    }
                                }
                            }
                        }
                        // Stops after the first Update element; any later ones are ignored.
                        break;
                    }
                }
            }
            catch
            {
            }
            // Returned even on failure, so unparseable text yields an entity with a null Version
            // and FilesManifest, which GetNewVersion rejects.
            return updateEty;
        } 
    }
}
