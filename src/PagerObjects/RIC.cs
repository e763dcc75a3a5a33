/*
 * Describes one RIC entry of a pager and translates RIC type names in both directions. The static
 * constructor fills two maps through InitMaps: sanitized public names to ricTypes, and ricTypes to
 * internal names. TryPublicTypeToRicType and PublicTypeToRicType read the first map and
 * InternalTypeFromRicType reads the second. LGAlarmForString converts one attribute's letter code
 * into its stored form.
 */
using System;
using System.Collections.Generic;
using Fendemex.Tools.QuanoVan.Utils;
using System.Text;

namespace Fendemex.Tools.QuanoVan.PagerObjects
{
    public class RIC
    {
        public const int RicNumberOfFrames = 8;
        public const int RicAddressMin = 0;
        public const int RicAddressMax = 2097151;

        #region RIC Type and construction

        /// <summary>
        /// The values are explicit, 0 through 15, so the numbers stay fixed if members are
        /// reordered.
        /// </summary>
        public enum ricTypes
        {
            ricTypeAlpha = 0,
            ricTypeNumeric = 1,
            ricTypeTone = 2,
            ricTypeNetId = 3,
            ricTypeEaText = 4,
            ricTypeEaTone = 5,
            ricTypeEaDelimiter = 6,
            ricTypeOap = 7,
            ricTypeTurboText = 8,
            ricTypeTurboNumeric = 9,
            ricTypeIdeaOap = 10,
            ricTypeIdeaAlpha = 11,
            ricTypeIdeaEaText = 12,
            ricTypeIdeaEaTone = 13,
            ricTypeIdeaTurboText = 14,
            ricTypeBeacon = 15
        }

        /// <summary>
        /// Eigenschaften der RIC
        /// </summary>
        public RIC()
        {
        }

        /// <summary>
        /// Fills this instance from ric through ObjectHelper.CopyProperties rather than copying
        /// each property here.
        /// </summary>
        public RIC(RIC ric)
        {
            ObjectHelper.CopyProperties(ric, this);
        }

        public int SheetColumn { get; set; }
        public List<int> Selections { get; set; }
        public int Frame { get; set; } // 5 - 11 (Nr. der RIC im Gerät)
        public string RICNr { get; set; }
        public string SubRICName { get; set; }	// In NetId's wird hier der Wert des Filters gespeichert
        public string Name { get; set; }
        public string LGAlarm { get; set; }
        public int? Melody { get; set; }
        public ricTypes Type { get; set; }
        public bool? Priority { get; set; }
        public int? Folder { get; set; }
        public int BackChannelNumber { get; set; }	// RIC Nr. die per BC bestätigt werden soll
        public bool BackChannel { get; set; }		// RIC Nr. muss per BC Bestätigt werden
        public int CryptoKey { get; set; }
        public int FixtextIndex { get; set; }

        // Konvertiert einen Type-String in den ASU-Value für den Typ
        private static readonly Dictionary<string, ricTypes> _ricTypeFromPublicType = new Dictionary<string, ricTypes>();

        private static readonly Dictionary<ricTypes, string> _internalTypeFromRicType = new Dictionary<ricTypes, string>();

        /// <summary>
        /// Removes dashes, spaces, semicolons, commas and underscores and lowercases the rest, so
        /// "IDEA-EA-Text" becomes "ideaeatext". Dots and other characters are kept.
        /// </summary>
        private static string SanitizeName(string name)
        {
            var b = new StringBuilder();
            var words = name.Split(new[] { '-', ' ', ';', ',', '_' });
            foreach (var word in words)
            {
                b.Append(word);
            }
            return b.ToString().ToLower();
        }

        /// <summary>
        /// "Turbo Ton" sanitizes to "turboton" and is read as TurboNumeric. An unknown name returns
        /// false with type set to Alpha, so callers must check the result before using type.
        /// </summary>
        public static bool TryPublicTypeToRicType(string value, out ricTypes type)
        {
            var sanitizedName = SanitizeName(value);
            // compatibility
            if (sanitizedName == "turboton")
            {
                sanitizedName = "turbonumeric";
            }
            if (_ricTypeFromPublicType.ContainsKey(sanitizedName))
            {
                type = _ricTypeFromPublicType[sanitizedName];
                return true;
            }
            type = ricTypes.ricTypeAlpha;
            return false;
        }

        /// <summary>
        /// Throws, instead of returning Alpha, when the name is unknown.
        /// </summary>
        public static ricTypes PublicTypeToRicType(string value)
        {
            ricTypes type;
            if (!TryPublicTypeToRicType(value, out type))
            {
                throw new Exception(string.Format("RIC Typ {0} wurde nicht gefunden!", value));
            }
            return type;
        }

        /// <summary>
        /// Every enum member is registered, so each defined value resolves. An integer cast to
        /// ricTypes outside 0 to 15 throws KeyNotFoundException.
        /// </summary>
        public static string InternalTypeFromRicType(ricTypes ricType)
        {
            return _internalTypeFromRicType[ricType];
        }

        /// <summary>
        /// Runs once before first use. The map fields are initialized before this body runs, so
        /// InitMaps can write to them. Only the third argument, the public name, becomes a lookup
        /// key: "Numerisch" is accepted, but "Numeric" is not.
        /// </summary>
        static RIC()
        {
            InitMaps(ricTypes.ricTypeAlpha, "Alpha", "Alpha");
            InitMaps(ricTypes.ricTypeNumeric, "Numeric", "Numerisch");
            InitMaps(ricTypes.ricTypeTone, "Tone", "Tone");
            InitMaps(ricTypes.ricTypeNetId, "NetId", "Net-ID");
            InitMaps(ricTypes.ricTypeEaText, "EaText", "EA-Text");
            InitMaps(ricTypes.ricTypeEaTone, "EaTone", "EA-Ton");
            InitMaps(ricTypes.ricTypeEaDelimiter, "EaDelimiter", "EA-Delimiter");
            InitMaps(ricTypes.ricTypeOap, "Oap", "Oap");
            InitMaps(ricTypes.ricTypeTurboText, "TurboText", "TurboText");
            InitMaps(ricTypes.ricTypeTurboNumeric, "TurboNumeric", "TurboNumeric");
            InitMaps(ricTypes.ricTypeIdeaOap, "IdeaOap", "IDEA-OAP");
            InitMaps(ricTypes.ricTypeIdeaAlpha, "IdeaAlpha", "IDEA-Alpha");
            InitMaps(ricTypes.ricTypeIdeaEaText, "IdeaEaText", "IDEA-EA-Text");
            InitMaps(ricTypes.ricTypeIdeaEaTone, "IdeaEaTone", "IDEA-EA-Ton");
            InitMaps(ricTypes.ricTypeIdeaTurboText, "IdeaTurboText", "IDEA-Turbo-Text");
            InitMaps(ricTypes.ricTypeBeacon, "Beacon", "Baken");
        }

        private static void InitMaps(ricTypes ricType, string internalType, string publicType)
        {
            publicType = SanitizeName(publicType);
            _ricTypeFromPublicType[publicType] = ricType;
            _internalTypeFromRicType[ricType] = internalType;
        }
        #endregion

        #region RIC helping Functions

        /// <summary>
        /// "§MF§" and "L" pass through unchanged, "A" or an empty string becomes "0", and "N"
        /// becomes "1". Matching is exact and case-sensitive, so "a" or null throws.
        /// </summary>
        public static string LGAlarmForString(string value)
        {
            if (value == "§MF§") return value;
            else if ((value == "A") || (value == "")) return "0";
            else if (value == "N") return "1";
            else if (value == "L") return "L";
            throw new Exception("Unbekannter Wert für Attribute LG Maske: " + value);
        }

        #endregion
    }
}
