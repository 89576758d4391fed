/*
 * Groups cell attribute values as plain short fields with no methods, so callers set and read each
 * one directly. A default instance has every field at zero.
 */
namespace XlsCrtR {
    /// <summary>
    /// As a value type, each assignment or argument pass copies all these fields, so changes made
    /// to a copy never reach the original.
    /// </summary>
    public struct CellAttr {
        
        public short FntNo;
        
        public short FmtNo;
        
        public short alcH;
        
        public short alcK;
        
        public short alcV;
        
        public short alcO;
        
        public short sTop;
        
        public short sBtm;
        
        public short sLft;
        
        public short sRit;
        
        public short pTop;
        
        public short pBtm;
        
        public short pLft;
        
        public short pRit;
        
        public short fPat;
        
        public short fPatFG;
        
        public short fPatBG;
        
        public short fSFit;
        
        public short fMCell;
        
        public short sgDiag;
        
        public short sDiag;
        
        public short pDiag;
        
        public short sIdnt;
        
        public short alcO97;
        
        public short Locked;
        
        public short Hidden;
    }
}
