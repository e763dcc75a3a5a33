/*
 * Holds a password string together with an Enhanced flag.
 */
using System.Windows.Forms;
namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    public class Password
    {
        public string PasswordString { get; set; }
        public bool   Enhanced      { get; set; }

        public Password() 
        {
        }

	}
}
