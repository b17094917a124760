// Stand-in for the maker's outside library Zallevia.Theme: the icon font's glyphs are not
// available, so every icon the program names is a blank placeholder.
namespace Zallevia.Theme.Icons
{
    public static class ControlIcons
    {
        private static readonly Dictionary<string, string> iconTable = new[]
        {
            "circle-left2", "file-empty2", "file-text2", "floppy-disk2", "folder-open", "folder-remove",
            "lamp8", "link5", "shrink7", "unlink5", "upload"
        }.ToDictionary(name => name, name => string.Empty);

        public static string GetIcon(string name)
        {
            return iconTable[name];
        }

        public static Dictionary<string, string> GetIconTable()
        {
            return iconTable;
        }
    }
}
