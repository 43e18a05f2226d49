/*
 * Holds the data for one template folder: its name, folder names, preset and index flags, page
 * count as text, template type and identifier.
 */
using System;

namespace RenvaRen.Data.Folder
{
    class TemplateFolderData
    {
        public string Name { get; set; }
        public string[] FolderList { get; set; }
        public bool IsPresetFolder { get; set; }
        public bool IsIndexFolder { get; set; }
        public string PageCount { get; set; }
        public int TemplateType { get; set; }
        public Guid GUID { get; set; }
    }
}
