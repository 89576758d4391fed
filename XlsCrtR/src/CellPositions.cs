/*
 * Pairs a name string with four integer fields, sx, sy, ex and ey, and holds no logic.
 */
namespace XlsCrtR {
    public struct CellPositions {
        
        public string name;
        
        public int sx;
        
        public int sy;
        
        public int ex;
        
        public int ey;
    }
}
