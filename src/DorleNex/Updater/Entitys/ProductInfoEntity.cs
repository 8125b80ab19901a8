/*
 * Holds the product name and release date read from the Product element of an update XML.
 */
using System;

namespace DorleNex.Updater.Entitys
{
    /// <summary>
    /// 产品信息
    /// </summary>
    internal class ProductInfoEntity
    {
        internal string GenericName { get; set; }
        internal DateTime ReleaseData { get; set; }
    }
}
