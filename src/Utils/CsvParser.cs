namespace Fendemex.Tools.QuanoVan.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class CsvParser
    {
        /// <summary>
        /// Splits one line at commas, trimming whitespace and taking quoted text as written. A
        /// quote without its closing quote throws, as does a quote directly after unquoted text.
        /// </summary>
        public static string [] Parse(string inputStr)
        {
            List<string> results = new List<string>();
            StringBuilder nextField = new StringBuilder();

            int i = 0;
            int n = inputStr.Length;
            // seems that read/readline already strips the nl

            if (inputStr.EndsWith(Environment.NewLine)){
                n -= Environment.NewLine.Length;
            }
            // A field is stored when its comma arrives; expectingNext tells whether a field is
            // still pending so the last one is added after the loop.
            bool expectingNext = true; // true at the beginning, so that we recognize an empty field at the beginning
            bool quoted = false; // the pending field was enclosed by "", so it is kept as written
            // after the field enclosed by "" we don't expect any more, sofar contrary to design guide.. 
            while (i < n)
            {
                switch (inputStr[i])
                {
                    case '\t':
                        
                    case ' ':
                        i++;
                        break;
                    case '\"':
                        // chars enclosed by ""
                        quoted = true;
                        i++;
                        int j = i;
                        while (i < n && inputStr[i] != '\"')
                        {
                            nextField.Append(inputStr[i++]);
                        }
                        if (i >= n)
                        {
                            throw new Exception (string.Format ("CsvParser: Fehler in der Eingabe. '\"' erwartet: Zeichen {0} von '{1}'", j, inputStr)) ;
                        }
                        i++;  
                        // contrary to design guide we are expecting another field after a closed quote... curently needed
                        break;
                    // A comma closes the pending field; a second comma in a row is skipped without
                    // adding an empty field.
                    case ',':
                        if (expectingNext) {
                            results.Add (quoted ? nextField.ToString() : nextField.ToString().Trim());
                            nextField.Clear();
                            quoted = false;
                            expectingNext = false;
                        }
                        else {
                            i++; // empty field- just ignore
                            expectingNext = true;
                        }
                        break;
                    default:
                        while (i < n && inputStr[i] != ',' && inputStr[i] != '\"')
                        {
                            nextField.Append(inputStr[i++]);
                        }
                        if (i < n && inputStr[i] != ',')
                        {
                            throw new Exception (string.Format ("CsvParser: Fehler in der Eingabe. Zeichen {0} von '{1}'", i, inputStr));
                        }
                        break;
                }
                while (i < n && (inputStr[i] == ' ' || inputStr[i] == '\t')) {
                    i++; // skip whitespace
                }
            }

            if (expectingNext){
                results.Add(quoted ? nextField.ToString() : nextField.ToString().Trim());
                nextField.Clear();
            }
            return results.ToArray();
        }

        /// <summary>
        /// Parses only the next line of the reader; null at the end of the input.
        /// </summary>
        public static string[] Parse(TextReader input)
        {
            string line = input.ReadLine();
            return line == null ? null : Parse(line);
        }
    }
}
