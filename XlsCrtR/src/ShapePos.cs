/*
 * Holds four ushort pairs, Sx/Sxh, Sy/Syv, Ex/Exh and Ey/Eyv, each limited to 0 through 65535.
 */
namespace XlsCrtR {
    public struct ShapePos {
        
        public ushort Sx;
        
        public ushort Sxh;
        
        public ushort Sy;
        
        public ushort Syv;
        
        public ushort Ex;
        
        public ushort Exh;
        
        public ushort Ey;
        
        public ushort Eyv;
    }
}
