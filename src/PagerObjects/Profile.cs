/*
 * A plain data holder for one profile: its sheet row, select or toggle type, number, flags, name,
 * user info, network and two RIC lists.
 */
using System.Collections.Generic;

namespace Fendemex.Tools.QuanoVan.PagerObjects
{
	public class Profile
	{
		public enum profileTypes { profSelect = 0, profToggle = 1}
		public int SheetRow { get; set; }
		public profileTypes Type { get; set; }
		public int Number { get; set; }
		public bool	Available { get; set; }
		public bool	Active { get; set; }
		public string Name { get; set; }
		public string UserInfo { get; set; }
        public Network Network { get; set; }
		public List<RIC> RICs { get; set; }
		public List<RIC> SingleRICs { get; set; }

		/// <summary>
		/// Defaults to available and active, with empty strings and lists, so callers can add RICs
		/// at once.
		/// </summary>
		public Profile()
		{
			Available = Active = true;
			UserInfo = Name = string.Empty;
			RICs = new List<RIC>();
			SingleRICs = new List<RIC>();
		}
	}
}
