/*
 * Holds alcH, alcV and rot as shorts, a SpaceFlg flag, an int cchTxt and a short cbRuns.
 */
namespace XlsCrtR {
    public struct TextBox {
        
        public short alcH;
        
        public short alcV;
        
        public short rot;
        
        public bool SpaceFlg;
        
        public int cchTxt;
        
        public short cbRuns;
    }
}
