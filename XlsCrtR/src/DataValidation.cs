/*
 * Carries one validation rule as plain fields: integer codes and flags, message strings, a numeric
 * min and max, a data string and the sqref rectangles.
 */
namespace XlsCrtR {
    using System.Drawing;
    
    
    public struct DataValidation {
        
        public int type;
        
        public int _operator;
        
        public int allowBlank;
        
        public int showInputMessage;
        
        public int showErrorMessage;
        
        public string errorTitle;
        
        public string error;
        
        public string promptTitle;
        
        public string prompt;
        
        public double min;
        
        public double max;
        
        public string data;
        
        /// <summary>
        /// The array is a reference, so copies of this struct share one Rectangle array, and a
        /// default instance leaves it null.
        /// </summary>
        public Rectangle[] sqref;
    }
}
