/*
 * Describes a paper size by an integer Kind, a name, and integer Width and Height.
 */
namespace XlsCrtR {
    public struct PaperInfo {
        
        public int Kind;
        
        public string PaperName;
        
        public int Width;
        
        public int Height;
    }
}
