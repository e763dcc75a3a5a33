/*
 * Copies every writable public property of the source's runtime type onto the target by
 * reflection, so reference-type values end up shared.
 */
namespace Fendemex.Tools.QuanoVan.Utils
{
    using System;
    using System.Linq;
    using System.Reflection;

    public static class ObjectHelper
    {
        public static void CopyProperties(object from, object to)
        {
            Type t = from.GetType();
            PropertyInfo[] pi = t.GetProperties();
            foreach (PropertyInfo p in pi)
            {
                if (p.CanWrite)
                {
                    p.SetValue(to, p.GetValue(from, null), null);
                }
            }
        }
    }
}
