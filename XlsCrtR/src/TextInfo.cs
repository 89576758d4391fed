/*
 * Describes one text item: an nType code, a font name, a double point size, colour as both an int
 * and a Color, style and nFontULine codes, and the text.
 */
namespace XlsCrtR {
    using System.Drawing;
    
    
    public struct TextInfo {
        
        public int nType;
        
        public string strFontName;
        
        public double dblFontPoint;
        
        public int nFontColor;
        
        public int nFontStyle;
        
        public Color clrText;
        
        public int nFontULine;
        
        public string strText;
    }
}
