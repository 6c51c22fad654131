namespace BrimerelFisher.CommonCore.PlotCore
{
    //* Save the text and any formula and small text from a list of lines
    public class TextLabelData
    {
        public string LabelText { get; set; }
        public bool HasSmallText { get; set; }
        public bool IsFormula { get; set; }

        //-------------------------------------------------------------------------
        public TextLabelData(string text)
        {
            LabelText = text;

            // A null text throws here.
            foreach (char thisChar in text)
            {
                if (SubAndSuperScriptConverter.IsSuperScript(thisChar) ||
                    SubAndSuperScriptConverter.IsSubScript(thisChar))
                {
                    IsFormula = true;
                    break;
                }
            }
        }

        //-------------------------------------------------------------------------
        //* Constructor with explicit formula and small text flags
        public TextLabelData(string text, bool formula, bool smallText)
        {
            LabelText = text;
            IsFormula = formula;
            HasSmallText = smallText;
        }
    }
}
