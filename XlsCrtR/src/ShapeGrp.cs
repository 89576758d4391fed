/*
 * Keeps grouping state for shapes: two flags, a set of dw coordinate fields with a parallel set of
 * dwWrk fields, a length, a type, a copy flag, a width and height, and two short maxima.
 */
namespace XlsCrtR {
    public struct ShapeGrp {
        
        public bool GrpFlg;
        
        public bool GrpFirstFlg;
        
        public int dwSx;
        
        public int dwSy;
        
        public int dwEx;
        
        public int dwEy;
        
        public int dwWrkSx;
        
        public int dwWrkSy;
        
        public int dwWrkEx;
        
        public int dwWrkEy;
        
        public int dwGrpLen;
        
        public int nType;
        
        public bool CopyFlg;
        
        public int dwWid;
        
        public int dwHei;
        
        /// <summary>
        /// These two are short, unlike the int fields above, so each is capped at 32767.
        /// </summary>
        public short shYMax;
        
        public short shXMax;
    }
}
