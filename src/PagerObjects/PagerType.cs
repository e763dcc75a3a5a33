/*
 * Describes the capabilities of each pager model and keeps a static registry that maps a model's
 * public name to its description. The static constructor fills the registry from
 * GetDefaultPagerTypes, and the lowercase ignore list from GetDefaultPagerTypesToIgnore, before
 * any static member is used. The Register methods can later replace either set as a whole. Lookups
 * normalize the given name with PublicTypeKey, so variants in dots, dashes and case resolve to one
 * entry. Instances are plain settable objects with a parameterless constructor, so they can be
 * built by XmlSerializer or copied with Assign.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fendemex.Tools.QuanoVan.PagerObjects
{
	[Serializable]
    public class PagerType
    {
        #region Static Stuff

        /// <summary>
        /// Keyed by PublicTypeKey output. Several entries may share one InternalType (DE10A serves
        /// four public names); only the key must be unique.
        /// </summary>
        [XmlIgnore]
        private static Dictionary<string, PagerType> publicTypeToInternalType;

        #endregion

        #region Properties
        public string InternalType { get; set; } // 040s8186, 040s8284, 040sb4
		public string PublicType { get; set; } // DE900, DE915, DE935

	    #region ignoreStrings
        [XmlIgnore]
        public static HashSet<string> IgnoreType { get; private set; }	// Hashset of strings to ignore during import
        #endregion
        public int MaxNetworks { get; set; } // Anzahl der max. parallel verwendeten RIC-Filter NetID
		public int MaxRICs { get; set; } // Anzahl der max. verwendeten RICs (Frames)
		public int MaxProfiles { get; set; } // Anzahl der Profile pro Gerät
        public int MaxFolders { get; set; } // Anzahl der Folder pro Gerät
		public int MaxStaticMessages { get; set; } // Anzahl der Statischen Meldungen pro Gerät
		public int MaxProfileNameLen { get; set; } // Max. Länge des Profilnamens
		public int MaxUserInfoLen { get; set; } // Max. Länge des Voice-Texts und Vorspann-User-Info
		public bool CanGSM { get; set; } // Gibt an, obe andere Parameter-GSM-abhängig eingestellt werden können

        #endregion

        #region Static Functions
        /// <summary>
        /// Dots and dashes become spaces and the result is lowercased, so "s.QUAD X.15" becomes "s
        /// quad x 15" and "S-QUAD X-15" hits the same entry. Existing spaces are kept.
        /// </summary>
        private static string PublicTypeKey(string publicType)
        {
			return publicType.Replace('.', ' ').Replace('-', ' ').ToLower();
        }
		static PagerType()
		{
			RegisterPagerTypes(GetDefaultPagerTypes());
			RegisterPagerTypesToIgnore(GetDefaultPagerTypesToIgnore());
		}

		/// <summary>
		/// The argument order differs from the property order: after maxProfiles come name length,
		/// user-info length, folders, then static messages. For example, the DE900 row means 1
		/// network, 32 RICs, 1 profile, 16-character names and user info, 1 folder and 32 static
		/// messages.
		/// </summary>
		public static List<PagerType> GetDefaultPagerTypes()
		{
            var types = new List<PagerType>();
            types.Add(new PagerType("DE10A", "BOSS 915", 1, 64, 3, 21, 21, 1, 64, false));
            types.Add(new PagerType("DE10A", "BOSS 935", 2, 256, 64, 21, 21, 3, 128, false));
            types.Add(new PagerType("DV09A", "H-DUO", 2, 256, 64, 21, 11, 3, 128, false));
            types.Add(new PagerType("DE12A", "s.QUAD X.15", 1, 64, 3, 21, 21, 1, 64, false));
            types.Add(new PagerType("DE12A", "s.QUAD X.35", 2, 256, 64, 21, 21, 3, 256, false));
            types.Add(new PagerType("DE12A", "s.QUAD ATEX", 2, 256, 64, 21, 21, 3, 256, false));
            types.Add(new PagerType("DE12A", "s.QUAD Voice", 5, 256, 64, 21, 21, 3, 256, false));
            types.Add(new PagerType("DE900", "DE900", 1, 32, 1, 16, 16, 1, 32, false));
            types.Add(new PagerType("DE10A", "DE915", 1, 64, 3, 21, 21, 1, 64, false));
            types.Add(new PagerType("DE925", "DE925", 1, 128, 9, 16, 16, 3, 128, false));
            types.Add(new PagerType("DE10A", "DE935", 2, 256, 64, 21, 21, 3, 128, false));
            types.Add(new PagerType("DE955e-G", "RES.Q-G", 2, 128, 64, 21, 21, 3, 128, true));
            types.Add(new PagerType("DE955e-GP", "RES.Q-GP", 2, 128, 64, 21, 21, 3, 128, true));
            types.Add(new PagerType("DE955e-G", "RES.Q XS", 2, 128, 64, 21, 21, 3, 128, true));
            types.Add(new PagerType("DE955e-GP", "RES.Q M", 2, 128, 64, 21, 21, 3, 128, true));
            types.Add(new PagerType("DE955e-GP", "RES.Q S", 2, 128, 64, 21, 21, 3, 128, true));
            return types;
        }
        public static List<string> GetDefaultPagerTypesToIgnore()
        {
            var stringlist = new List<string>();
            stringlist.Add("kein gerät");
            stringlist.Add("ende");
            return stringlist;
        }
		/// <summary>
		/// The registry is replaced before any entry is checked. On a duplicate key the old
		/// registry is therefore gone, and only the entries added before the duplicate remain.
		/// </summary>
		public static void RegisterPagerTypes(List<PagerType> pagerTypes)
		{
			publicTypeToInternalType = new Dictionary<string, PagerType>();
            foreach (var pt in pagerTypes)
            {
                var key = PublicTypeKey(pt.PublicType);
                if (publicTypeToInternalType.ContainsKey(key))
                {
                    throw new Exception(string.Format("Konfigurationsfehler: 'PublicType' muss eindeutig sein! Mehrfach: '{0}' == '{1}'", pt.PublicType, publicTypeToInternalType[key].PublicType));
                }
                publicTypeToInternalType[key] = pt;
            }
		}
        /// <summary>
        /// Entries are stored lowercase, so callers must lowercase a name before testing it against
        /// IgnoreType.
        /// </summary>
        public static void RegisterPagerTypesToIgnore(List<string> pagerTypesToIgnore)
        {
            IgnoreType = new HashSet<string>();
            foreach (var ignoreElem in pagerTypesToIgnore)
            {
                IgnoreType.Add(ignoreElem.ToLower());
            }
        }

        /// <summary>
        /// Any lookup failure, whether from an unknown name or a null one, is turned into one
        /// generic exception without the original details.
        /// </summary>
        public static string PublicTypeToInternalType(string publicName)
        {
            try
            {
                return publicTypeToInternalType[PublicTypeKey(publicName)].InternalType;
            }
            catch (Exception)
            {
                throw new Exception("Interner Fehler: Kann den internen Pager-Typ nicht ermitteln!");
            }
        }
        /// <summary>
        /// Unlike PublicTypeToInternalType, an unknown name surfaces as the dictionary's
        /// KeyNotFoundException.
        /// </summary>
        public static PagerType PagerTypeFromPublicName(string publicName)
        {
            return publicTypeToInternalType[PublicTypeKey(publicName)];
        }
        /// <summary>
        /// Copies all ten properties from one instance onto another. A new property must be added
        /// here too, or Assign will leave it behind.
        /// </summary>
        public static void Assign(PagerType from, PagerType to)
        {
            to.PublicType = from.PublicType;
            to.InternalType = from.InternalType;
            to.MaxNetworks = from.MaxNetworks;
            to.MaxRICs = from.MaxRICs;
            to.MaxProfiles = from.MaxProfiles;
            to.MaxProfileNameLen = from.MaxProfileNameLen;
            to.MaxUserInfoLen = from.MaxUserInfoLen;
            to.MaxFolders = from.MaxFolders;
            to.MaxStaticMessages = from.MaxStaticMessages;
            to.CanGSM = from.CanGSM;
        }

        #endregion
        /// <summary>
        /// Required by XmlSerializer, which builds instances through a public parameterless
        /// constructor and then sets their properties.
        /// </summary>
        public PagerType()
        {
        }

        public PagerType(string internalType, string publicType, int maxNetworks, int maxRICs, int maxProfiles, int maxProfileNameLen, int maxUserInfoLen, int maxFolders, int maxStaticMessages, bool gsm)
        {
            InternalType = internalType;
            PublicType = publicType;
            MaxNetworks = maxNetworks;
            MaxRICs = maxRICs;
            MaxProfiles = maxProfiles;
            MaxProfileNameLen = maxProfileNameLen;
            MaxUserInfoLen = maxUserInfoLen;
            MaxFolders = maxFolders;
            MaxStaticMessages = maxStaticMessages;
            CanGSM = gsm;
        }
    }
}
