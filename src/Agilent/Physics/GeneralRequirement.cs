namespace Agilent.Physics
{
	using System;
	using Microsoft.Win32;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Text.RegularExpressions;
	
	/// <summary>
	/// One rule from the manager XML: a Requires expression, optional family and options filters,
	/// and a map from hardware-manager type to an expression of types. The result is only
	/// meaningful after CheckRequirements.
	/// </summary>
	public class GeneralRequirement
	{
		private string m_Name;
		private string m_Family;
		private string m_Options;
		private string m_Requirement;
		private Hashtable m_hashTable;
		private CustomGeneralRequirementsHandler m_CustomRequirementsHandler;
		private bool m_valid;
        private List<string> m_MatchedHardwareNames;

        /// <summary>
        /// This list is cleared on every check. It is filled only by the plain Requires evaluation,
        /// with each term that matched a hardware name.
        /// </summary>
        public List<string> MatchedHardwareNames
        {
            get { return m_MatchedHardwareNames; }
        }

		/// <summary>
		/// Initialize members
		/// </summary>
		public GeneralRequirement(string name, string requirement, string customRequirement, string family, string options, Hashtable hashTable)
		{
			m_Name = name;
			m_Family = family;
			m_Options = options;
			m_Requirement = requirement;
			m_hashTable = hashTable;
            m_MatchedHardwareNames = new List<string>();

			if (customRequirement != null)
			{
				m_CustomRequirementsHandler = new CustomGeneralRequirementsHandler(customRequirement);
			}
		}
		
		/// <summary>
		/// This function checks if requirements are listed as valid.  By default this is true.  If there are custom requirements then this function calls the CustomRequirementsHandler
		/// </summary>
		public void CheckRequirements(string[] hwMgrTypesAsStrings, string[] hwNamesAsStrings, string family, string[] options, bool useCustomHandler = true)
		{
			// default valid to true unless found otherwise in below code.
			this.Valid = true;
            m_MatchedHardwareNames.Clear();

            // The custom handler's result replaces the Requires evaluation. The family and options
            // filters below still apply.
            if (useCustomHandler && m_CustomRequirementsHandler != null)
            {
                this.Valid = m_CustomRequirementsHandler.CheckRequirements(this, hwMgrTypesAsStrings, hwNamesAsStrings, family, options);
            }
            else if (m_Requirement == null || m_Requirement.CompareTo("true") != 0)
            {
				if (m_Requirement != null)
                {
                    // Old & Common way is to process Requirements without custom requirements handlers
                    // e.g. <Requires>LO+RF+IF|FIQ_MainRF</Requires>
				    char[] delimiters = "+|".ToCharArray();
				    string tempOpsExpression = m_Requirement;
				    string[] hardwareStrings = m_Requirement.Split(delimiters);

				    foreach (string hardwareName in hardwareStrings)
				    {
					    bool isValid = false;
					    
					    string reqName = hardwareName;

					    // The '!' is stripped only for lookup. It stays in the expression, so
					    // substitution yields "!true" or "!false".
					    if (reqName.IndexOf("!") == 0)
					    {
						    reqName = reqName.Remove(0, 1); // Remove the !
					    }

					    // Example: the map has "LO" -> "LO1|LO2" and the types present are {LO2}.
					    // The rebuilt string is "false|true", which is valid.
					    if (m_hashTable.ContainsKey(reqName))
					    {		// reqName may be a hwmgr type (e.g. LO ) 
						    string expr = m_hashTable[reqName].ToString();	// get the expr -- made of hwnames 
						    StringBuilder newExpr = new StringBuilder();

						    string[] s = expr.Split(delimiters);

						    int indexPos = 0;
						    for (int i = 0; i < s.Length; ++i)
						    {
							    string currentHWNameStr = s[i]; // e.g. LO or LO!
							    int nextIndexPos = indexPos + currentHWNameStr.Length;

							    // This copies the delimiter that follows this name, so the rebuilt
							    // string keeps the same '+'/'|' structure. It is empty after the
							    // last name.
							    string cchar = (nextIndexPos < expr.Length) ? expr[nextIndexPos].ToString() : "";

							    string evalString = "";
							    if (currentHWNameStr.IndexOf("!") == 0)
							    {
								    currentHWNameStr = currentHWNameStr.Remove(0, 1); // Remove the !
								    evalString = "!";
							    }

							    // check hardwareManagerType found - e.g. "RF" exists in "RF/mmVCO" in Requirements.
							    bool found = false;
							    for (int j = 0; found == false && j < hwMgrTypesAsStrings.Length; j++)
							    {
								    found = String.Compare(currentHWNameStr, hwMgrTypesAsStrings[j]) == 0;
							    }
							    if (found)
							    {
								    newExpr.Append(evalString+ "true" + cchar);
							    }
							    else
							    {
								    newExpr.Append(evalString + "false" + cchar);
							    }
							    indexPos = nextIndexPos + 1;
						    }

						    isValid = CompareAND_OR(newExpr.ToString());
					    }
					    else
					    {		// Not found in the hashtable, then reqName may be HW Name (like RF_Spitfire). Compare with all passed names.
						    int i;
						    for (i = 0; isValid == false  &&  i < hwNamesAsStrings.Length; i++)
						    {
							    // search for "RF_MatchedName"
                                Regex reg = new Regex("^" + reqName + "_*", RegexOptions.IgnoreCase);
                                isValid = reg.Match(hwNamesAsStrings[i]).Success;
							    if (isValid)
							    {
								    m_MatchedHardwareNames.Add(reqName);
							    }
						    }
					    }
					    if (isValid)
					    {
						    //Requires contains true and false values for hardware that are in hardware list
						    tempOpsExpression = new Regex(@"\b" + reqName + @"\b").Replace(tempOpsExpression,"true");
					    }
					    else
					    {
						    tempOpsExpression = new Regex(@"\b" + reqName + @"\b").Replace(tempOpsExpression,"false");
					    }
				    }
				    // evaluation completed.
				    this.Valid = CompareAND_OR(tempOpsExpression);
                }
			}
            // process, if specified in xml, a specific family like
			if (m_Family != null && m_Family != String.Empty)
			{
				// Families are alternatives, matched case-insensitively. A single "!X" entry
				// accepts every family except X. '!' works only when it is the sole entry.
				string[] validFamilies = m_Family.Split('|');
				bool validfamily = false;
				// if only one family specfied  as invalid - !PXE
				if (validFamilies.Length == 1 && validFamilies[0][0] == '!'  &&  String.Compare(family, validFamilies[0].Substring(1), true) != 0)
				{
					validfamily = true;
				}
				
				foreach(string foundFamily in validFamilies)
				{
					if (String.Compare(family, foundFamily, true) == 0)
					{
						validfamily = true;
					}
				}
				this.Valid = this.Valid && validfamily;
			}
            // process, if specified, a specific special option
			if (m_Options != null && m_Options != String.Empty)
			{
				bool validOption = false;
				char[] delimiters = "+|".ToCharArray();
				string opsExpression = m_Options;
               
				// Options use the same '+'/'|' grammar. Each name is a case-insensitive prefix
				// match against the chassis options.
				string[] srchOptions = m_Options.Split(delimiters);
				foreach (string optionName in srchOptions)
				{
					bool found = false; 
					string testOption = optionName;
					if (testOption.IndexOf("!") == 0)
					{
						testOption = testOption.Remove(0,1);
					}
					for(int i=0; found == false && i<options.Length; i++)
					{
						// search for "RF_MatchedName" or "RF"
                        Regex reg = new Regex("^" + testOption + "_*", RegexOptions.IgnoreCase);
                        found = reg.Match(options[i]).Success;
					}
					if (found)
					{
						opsExpression = new Regex(@"\b" + testOption + @"\b").Replace(opsExpression, "true");
					}
					else
					{
						opsExpression = new Regex(@"\b" + testOption + @"\b").Replace(opsExpression, "false");
					}
					// The evaluation is redone after each substitution. Only the last one, with
					// every name replaced, decides the result.
					validOption = CompareAND_OR(opsExpression);
				}
				this.Valid = this.Valid && validOption;
			}
		}

		/// <summary>
		/// This function is a simple get function for each requirements validity.
		/// </summary>
		public bool IsValid()
		{
			return Valid;
		}

		/// <summary>
		/// This function searches the OR expressions for a true.
		/// </summary>
		private bool CompareAND_OR(string reqExpression)
		{
			bool foundReq = true;
			string andChar = "+";
			// An empty expression gives one empty AND term, which evaluates false.
			string[] reqANDElements = reqExpression.Split(andChar.ToCharArray());

			for (int i = 0; i < reqANDElements.Length; i++)
			{
				if (CompareOR(reqANDElements[i]) == false)
				{
					foundReq = false;
					break;
				}
			}
			return foundReq;
		}

		/// <summary>
		/// This functions evaluates the boolean OR requirements.
		/// </summary>
		private bool CompareOR(string ORExpression)
		{
			string orChar = "|";
			string[] reqORElements = ORExpression.Split(orChar.ToCharArray());
			for (int j = 0; j < reqORElements.Length; j++)
			{
				// Only the literal "true" and "!false" count as true. "false", "!true" and any
				// name left unreplaced count as false.
				if (String.Compare(reqORElements[j], "true") == 0)
				{
					return true;
				}
				else if(String.Compare(reqORElements[j], "!false") == 0) //<Requires>!LO</Requires>
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		///  This is a simple get and set for validity of requirement.
		/// </summary>
		private bool Valid
		{
			get {return m_valid;}
			set {m_valid = value;}
		}
		public string Name
		{
			get {return m_Name;}
			set {m_Name = value;}
		}
		public string Requirement
		{
			get {return m_Requirement;}
			set {m_Requirement = value;}
		}
	}
}
