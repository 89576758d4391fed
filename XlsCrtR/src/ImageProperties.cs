/*
 * Bundles the settings of one drawn image or shape object into a single value type with no
 * methods. It holds an angle, margins, fill and line colours and styles, arrow values, a bitmap
 * file path, font and text layout values, and WMF mode, bounds and size. It also holds an anchor
 * made of sx, sy, ex and ey, each with its own offset field. Callers fill and read the fields
 * directly, and copying the struct copies every field, including the embedded Rectangle and Point
 * values.
 */
namespace XlsCrtR {
    using System.Drawing;
    
    
    public struct ImageProperties {
        
        public ushort wAngle;
        
        /// <summary>
        /// Rectangle is itself a struct, so rcMargin is stored inline and is all zeros in a default
        /// instance.
        /// </summary>
        public Rectangle rcMargin;
        
        public bool bOle;
        
        public uint dwYellowPoint;
        
        public uint dwYellowPoint2;
        
        public ushort wFillEffect;
        
        public uint dwForeColor;
        
        public bool bHalfTrans;
        
        public uint dwBackColor;
        
        public ushort wPatternNo;
        
        public ushort wGradation;
        
        public uint dwVariation;
        
        public ushort wFixedType;
        
        public uint dwColorType;
        
        public bool bNoFill;
        
        public uint dwLineForeColor;
        
        public uint dwLineBackColor;
        
        public ushort wLinePattern;
        
        public uint dwLineWidth;
        
        public ushort wLineStyle;
        
        public ushort wArrowStyleS;
        
        public ushort wArrowStyleE;
        
        public ushort wArrowSizeS;
        
        public ushort wArrowSizeE;
        
        public ushort wLineDash;
        
        public string strBitmapFile;
        
        public string strFontName;
        
        public int nFontPoint;
        
        public int nFontColor;
        
        public int nFontStyle;
        
        public int nFontULine;
        
        public int nTextAnchor;
        
        public int nTextAlign;
        
        public int nTextRot;
        
        public int WMF_mode;
        
        public Rectangle WMF_rcBounds;
        
        public Point WMF_ptSize;
        
        public uint grfPersistent;
        
        /// <summary>
        /// Each position field is followed by a matching off field, and all eight are ushort, so no
        /// value above 65535 fits.
        /// </summary>
        public ushort sx;
        
        public ushort sxoff;
        
        public ushort sy;
        
        public ushort syoff;
        
        public ushort ex;
        
        public ushort exoff;
        
        public ushort ey;
        
        public ushort eyoff;
    }
}
