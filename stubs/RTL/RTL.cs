// Stand-in for the RTLService right-to-left text plugin: plain, it returns the text unchanged.
namespace RTLService
{
    public class RTL
    {
        // The game only casts 2 to it; the member names are not known.
        public enum NumberFormat { }

        public static string Convert(string text, NumberFormat numberFormat, bool flag) { return text; }

        // font: what measures the width; the game passes null.
        public static string ConvertWordWrap(string text, float width, object font, NumberFormat numberFormat, bool isBold) { return text; }
    }
}
