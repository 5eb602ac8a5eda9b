/*
 * Shortens a number to one decimal place with a K, M or G suffix; the symbols are public fields a
 * caller may replace.
 */
namespace ElraRia {
    public class BoardValueFormatter {
        public string KiloSymbol = "K";
        public string MegaSymbol = "M";
        public string GigaSymbol = "G";
        
        public BoardValueFormatter() {

        }

        public string Format(float value) {
            string suffix = "";
            // Each threshold is a tenth of its unit, so 500 gives "0.5K" and 500000 gives "0.5M";
            // values of 100 or less, including negatives, keep no suffix.
            if(value > 100000000.0f) {
                value /= 1000000000.0f;
                suffix = GigaSymbol;
            } else if(value > 100000.0f) {
                value /= 1000000.0f;
                suffix = MegaSymbol;
            } else if(value > 100.0f) {
                value /= 1000.0f;
                suffix = KiloSymbol;
            }

            return string.Format("{0:F1}{1}", value, suffix);
        }
    }
}
