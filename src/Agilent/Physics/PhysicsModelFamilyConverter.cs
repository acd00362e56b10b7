/*
 * Maps instrument family names to model strings and model strings back to families, through two
 * independent lookups. Both compare exact text, case included, and return null for null or
 * unlisted input. Instance hands out one shared converter, but the class holds no state, so any
 * instance gives the same answers.
 */
namespace Agilent.Physics
{
	using System;

	/// <summary>
	/// Converts between instrument family names and model numbers.
	/// </summary>
	public class PhysicsModelFamilyConverter
	{
		private static PhysicsModelFamilyConverter m_Instance;
		public PhysicsModelFamilyConverter()
		{
		}

		/// <summary>
		/// The shared instance is created on the first get and reused after that.
		/// </summary>
		public static PhysicsModelFamilyConverter Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new PhysicsModelFamilyConverter();
				}
			
				return m_Instance;
			}
		}
		
		public string GetModelFromFamily (string family)
		{
			string returnvalue = null;

			if (family != null)
			{
					// CompareTo checks the whole string, so "mxa" or "MXA " match nothing and the
					// method returns null.
					if (family.CompareTo("MXA") == 0)
					{
						returnvalue = "N9020A";
					}
					else if (family.CompareTo("EXA") == 0)
					{
						returnvalue = "N9010A";
					}
					else if (family.CompareTo("PXA") == 0)
					{
						returnvalue = "N9030A";
					}
					else if (family.CompareTo("UXA") == 0)
					{
						returnvalue =  "N9040B";
					}
					else if (family.CompareTo("CXA") == 0)
					{
						returnvalue = "N9000A";
					}
					else if (family.CompareTo("CXA_m") == 0)
					{
						returnvalue = "M9290A";
					}
					else if (family.CompareTo("MXE") == 0)
					{
						returnvalue = "N9038A";
					}
					else if (family.CompareTo("EXT") == 0)
					{
						returnvalue = "E6607A";
					}
					else if (family.CompareTo("XA") == 0)
					{
						returnvalue = "N90X0A";
					}
					else if (family.CompareTo("PXE") == 0)
					{
						returnvalue = "N9048B";
					}
				}
				return returnvalue;
			}

		public string GetFamilyFromModel (string model)
		{
			string returnvalue = null;

			if (model != null)
			{
				// Several models map to each family, but GetModelFromFamily returns only one model
				// per family, so a round trip can change the model. For example, "N9010B" gives
				// "EXA", and "EXA" gives back "N9010A".
				switch (model)
				{
					case "N9010A": case "N9010B": returnvalue = "EXA"; break;
					case "SPN9003A": case "SPN9026A": returnvalue = "EXA"; break;
					case "N8973B": case "N8974B": case "N8975B": case "N8976B": returnvalue = "EXA"; break;
					case "N9020A": case "N9020B": returnvalue = "MXA"; break;
					case "N9020N": returnvalue = "MXA"; break;
					case "N9030A": case "N9030B": returnvalue = "PXA"; break;
					case "N9040B": case "N9041B": returnvalue = "UXA"; break;
					case "N9000A": case "N9000B": returnvalue = "CXA"; break;
					case "M9290A": returnvalue = "CXA_m"; break;
					case "N9038A": case "N9038B": returnvalue = "MXE"; break;
					case "E6607A": case "E6607B": case "E6607C": case "E66XXA": returnvalue = "EXT"; break;
					case "N90X0A": returnvalue = "XA"; break;
					case "N9048B": returnvalue = "PXE"; break;
				}
			}

			return returnvalue;
		}
	}
}
