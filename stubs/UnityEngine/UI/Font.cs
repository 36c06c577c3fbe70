// Stand-in for UnityEngine.Font: a named font asset that UI Text refers to; no glyphs are held.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public Material material { get; set; }
        public string[] fontNames { get; set; }
        public bool dynamic { get { return true; } }
        public int fontSize { get { return 0; } }

        public bool HasCharacter(char c)
        {
            return true;
        }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            Font font = new Font(fontname);
            font.fontNames = new string[] { fontname };
            return font;
        }
    }
}
