namespace ZALRIVO.PG5.Fupla.Model.Core
{
    /// <summary>
    /// The comment lines that mark the parts of a template file. A begin marker opens its part;
    /// any other comment line closes it.
    /// </summary>
    public static class TemplateFileDefs
    {
        public const string TEMPLATE_PAGE_BEGIN = "//PAGE_BEGIN";
        public const string TEMPLATE_GENERAL_RESOURCES_BEGIN = "//GENERAL_RESOURCES_BEGIN";
        public const string TEMPLATE_GENERAL_RESOURCES_END = "//GENERAL_RESOURCES_END";
        public const string TEMPLATE_TEXTDB_RESOURCES_BEGIN = "//TEXTDB_RESOURCES_BEGIN";
        public const string TEMPLATE_TEXTDB_RESOURCES_END = "//TEXTDB_RESOURCES_END";
        public const string TEMPLATE_TAGS_BEGIN = "//TAGS_BEGIN";
        public const string TEMPLATE_TAGS_END = "//TAGS_END";
    }
}
