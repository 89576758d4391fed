/*
 * Pairs a text string with StrFirst and FntNo short arrays, and copies of this struct share those
 * arrays.
 */
namespace XlsCrtR {
    public struct TextData {
        
        public string strText;
        
        public short[] StrFirst;
        
        public short[] FntNo;
    }
}
