/*
 * Holds four start texts in one array and exposes each slot as its own property.
 */
using System.Windows.Forms;

namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    public class StartTexts
    {
        public string[] AllStartTexts { get; set; }
        /// <summary>
        /// Slots start out null. The accessors index AllStartTexts directly, so assigning an array
        /// shorter than four makes the higher accessors throw.
        /// </summary>
        public string StartText1 { get { return AllStartTexts[0]; } set { AllStartTexts[0] = value; } }
        public string StartText2 { get { return AllStartTexts[1]; } set { AllStartTexts[1] = value; } }
        public string StartText3 { get { return AllStartTexts[2]; } set { AllStartTexts[2] = value; } }
        public string StartText4 { get { return AllStartTexts[3]; } set { AllStartTexts[3] = value; } }
        
        public StartTexts()
        {
            AllStartTexts = new string[4];
        }
	}
}
