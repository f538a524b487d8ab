/*
 * Describes one displayed column: name, data type, format, position, reference id, filter and
 * image-download settings, display rules and a personal-data flag.
 */
using System;
using System.Collections.Generic;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Common
{
    public class HeaderConfig
    {
        public string Name { get; set; }
        public ItemDataType DataType { get; set; }
        public string Format { get; set; }
        public RowDisplayPosition DisplayAt { get; set; }
        public Guid? RefId { get; set; }
        public bool DisableFilter { get; set; }
        public string DownloadImagesFormula { get; set; }
        public List<ScreenDesignDisplayRule> DisplayRules { get; set; }
        public bool? IsPersonalData { get; set; }

        /// <summary>
        /// Returns Name, so lists and debug views show the column name, which may be null.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
