namespace Fendemex.Tools.QuanoVan
{
    public class Globals
    {
        public static Settings Settings { get; set; }

        //maximum number of pagers per generated file
        public static int MaxPagersPerFile = 200;
    }
}
