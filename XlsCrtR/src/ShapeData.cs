/*
 * Collects the settings of one shape as plain fields. They cover FigureNo and BlipNo, YelowPoint
 * values, line colour, dash, style, width and pattern, and arrow direction, style and size fields.
 * They also cover fill flags, colours, texture, pattern, a bitmap file path, gradient values, a
 * text box margin and an OLE flag.
 */
namespace XlsCrtR {
    using System.Drawing;
    
    
    public struct ShapeData {
        
        /// <summary>
        /// FigureNo is short while the other numeric fields are int, so it holds at most 32767.
        /// </summary>
        public short FigureNo;
        
        public int BlipNo;
        
        public int YelowPoint;
        
        public int YelowPoint2;
        
        public int LineColor;
        
        public int LineDash;
        
        public int LineStyle;
        
        public int LineWidth;
        
        public int LinePattern;
        
        public int LineFcolor;
        
        public int LineBcolor;
        
        public int Angle;
        
        public int ArrowDirect;
        
        public int SArrowStyl;
        
        public int SArrowSize;
        
        public int EArrowStyl;
        
        public int EArrowSize;
        
        /// <summary>
        /// Both flags default to false, so an instance that is never set has them off.
        /// </summary>
        public bool NoFillFlg;
        
        public bool HalfClsFlg;
        
        public int FillColor;
        
        public int FillEffect;
        
        public int TextureNo;
        
        public int PatternNo;
        
        public string BitMapFile;
        
        public int ColorType;
        
        public int PatFcolor;
        
        public int PatBcolor;
        
        public int GradFcolor;
        
        public int GradBcolor;
        
        public int FixedType;
        
        public int Gradation;
        
        public int Variation;
        
        /// <summary>
        /// Rectangle is a value type, so this margin is stored inline and is zeroed by default.
        /// </summary>
        public Rectangle TxtBoxMrg;
        
        public bool OleFlg;
    }
}
