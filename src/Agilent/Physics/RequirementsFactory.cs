namespace Agilent.Physics
{
	using System;
	using System.Collections;
	using System.Xml;
	using System.Xml.Schema;
	using System.IO;

	/// <summary>
	/// Handles the creation of the requirements file to determine hardware dependencies
	/// </summary>
	public class RequirementsFactory : MarshalByRefObject
	{
		private string m_SchemaFileName;
        private const string m_DeveloperDir = @"..\..\..\..\..\SAHardwareControl\etc\";
		private string m_ManagerFileName;
		private ArrayList m_List = new ArrayList();
		private Hashtable m_HashTable = new Hashtable();
		private string m_Title;

		/// <summary>
		/// Saves the root node of the xml schema. This is the name of all requirements for particular managers.
		/// </summary>
		public RequirementsFactory(string title)
		{
			m_Title = title;
            // One title selects the rule element name plus a matching schema and data file pair.
            m_SchemaFileName = "Genova" + title + "Manager.xsd";
			m_ManagerFileName = "Genova" + title +"Manager.xml";
		}

		/// <summary>
		/// Gets the default location of the hads physics directory, relative to the current directory.
		/// </summary>
		private string GetRelativeHadsPath()
		{
            // The result keeps a trailing separator, because Build appends file names by plain
            // concatenation. It depends on the working directory.
            return Path.GetFullPath(Path.Combine(Environment.CurrentDirectory, m_DeveloperDir));			
		}
		
		/// <summary>
		/// Gets the location of where the hads physics directory is installed.
		/// Check the registry first, and if that fails, return the default location
		/// </summary>
		private string InstallHardwarePath()
		{
			string path;

			try
			{
				// A registry path must also end with a separator, for the same concatenation.
				path = RegistryAccess.Instance.GetStringSAPhysicsRegistryValue("HardwarePath");
				// If registry is not set then it will return empty instead of null
				if (path == null  || path == String.Empty)
				{
					path = GetRelativeHadsPath();
				}
			}
			catch
			{
				path = GetRelativeHadsPath();
			}

			return path;
		}

		/// <summary>
		/// This function inserts errors and warnings from the validation.
		/// </summary>
		private void ValidationError(object sender, System.Xml.Schema.ValidationEventArgs args)
		{
               if (args.Severity == System.Xml.Schema.XmlSeverityType.Error)
                   HadsErrorBuilder.Instance.insertError(ReportEnumType.XmlValidation, args.Message);
               else
                   HadsErrorBuilder.Instance.insertWarning(ReportEnumType.XmlValidation, args.Message);
		}

		/// <summary>
		/// Builds the manager xml requirements
		/// </summary>
		public void Build()
		{
			string filePath = InstallHardwarePath();
			string fullFileName = filePath + m_ManagerFileName;

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// The file is validated only when the schema exists and its setup does not throw.
			// Otherwise it is read unvalidated. Validation problems are reported, never thrown.
			if (File.Exists(filePath + m_SchemaFileName))
			{
				try
				{
					readerSettings.DtdProcessing = DtdProcessing.Ignore;
					readerSettings.ValidationType = ValidationType.Schema;
					readerSettings.ValidationFlags = XmlSchemaValidationFlags.AllowXmlAttributes;
					readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
					readerSettings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(this.ValidationError);
					readerSettings.Schemas.Add("http://tempuri.org/" + m_SchemaFileName, filePath + m_SchemaFileName) ;
				}
				catch
				{
					// if the above fails it does not validate the schema;
				}
			}

			// A missing manager file makes Build throw; Build does not catch it.
			XmlReader reqXMLReader = XmlReader.Create(fullFileName, readerSettings);
			string type = "";
			string tValue = "";
			string requiresValue = "";
			string name = "";
			string family = "";
			string options = "";
			string cust = null;

			Hashtable typeMap = new Hashtable();
			try
			{
				// ReadInnerXml leaves the reader on the node after the element, which the loop then
				// takes as it is instead of reading past it.
				bool onNextNode = false;
				while (onNextNode || reqXMLReader.Read())
				{
					onNextNode = false;
					switch (reqXMLReader.NodeType)
					{
						case XmlNodeType.Element:
							// A rule element resets the per-rule fields so nothing carries over from
							// the previous rule.
							if (String.Compare(reqXMLReader.Name, m_Title) == 0 )
							{
								typeMap = new Hashtable();
								name = reqXMLReader.GetAttribute("name");
								family = null;
								requiresValue = null;
								tValue = null;
								options = null;
								cust = null;
							}
							else if (String.Compare(reqXMLReader.Name, "Type") == 0)
							{
								type = reqXMLReader.GetAttribute("name");
							}
							else if (String.Compare(reqXMLReader.Name, "Requires") == 0)
							{
								cust = reqXMLReader.GetAttribute("CustomVerifier");
								// ReadInnerXml moves past the element, so its end element never
								// reaches this loop.
								requiresValue = reqXMLReader.ReadInnerXml();
								onNextNode = true;
							}
							else if (String.Compare(reqXMLReader.Name, "Family") == 0)
							{
								family = reqXMLReader.ReadInnerXml();
								onNextNode = true;
							}
							else if (String.Compare(reqXMLReader.Name, "type") == 0)
							{
								// Lowercase "type" is a child holding the value for the enclosing
								// "Type"; the names are compared case-sensitively.
								tValue = reqXMLReader.ReadInnerXml();
								onNextNode = true;
							}
							else if (String.Compare(reqXMLReader.Name, "Options") == 0)
							{
								options = reqXMLReader.ReadInnerXml();
								onNextNode = true;
							}
							else
							{
								NewXmlElement(reqXMLReader);
							}
							break;
						case XmlNodeType.EndElement:
							if (String.Compare(reqXMLReader.Name, m_Title) == 0)
							{
								// The rule is built at its end element, after all its children have
								// been read.
								GeneralRequirement newHardwareRequirement = NewGeneralRequirement(name, requiresValue, cust, family, options, typeMap);	
								m_List.Add(newHardwareRequirement);
							}
							else if (String.Compare(reqXMLReader.Name, "Type") == 0)
							{	
								// A duplicate Type name within one rule makes Hashtable.Add throw.
								typeMap.Add(type, tValue);
							}
							else
							{
								NewXmlEndElement(reqXMLReader);
							}
							break;
					}
				
				}
			}
			finally
			{
				// Closed however the read ends, so the rules file is not held open after Build.
				reqXMLReader.Close();
			}
		}

		/// <summary>
		/// Binds the data in the XML file to the specified type.
		/// The types args onlt needs to be able to support single family and individual options.
		/// </summary>
        public void Bind(string[] hardwareTypesAsStrings, string[] hwNames, string model, string[] options)
		{
			m_HashTable.Clear();

			foreach(GeneralRequirement reqdAlg in m_List)
			{
                reqdAlg.CheckRequirements(hardwareTypesAsStrings, hwNames, model, options, true); // custom handlers will be executed always. Declaration in xml defines custom handler
                // Rules may share a name. The name is valid if any of them is valid, and a later
                // false never overwrites a true.
                if (m_HashTable.ContainsKey(reqdAlg.Name))
				{
					if (!(bool)m_HashTable[reqdAlg.Name])
					{
						m_HashTable.Remove(reqdAlg.Name);
						m_HashTable.Add(reqdAlg.Name, reqdAlg.IsValid());
					}
				}
				else
				{
					m_HashTable.Add(reqdAlg.Name, reqdAlg.IsValid());
				}
			}
		}

		/// <summary>
		/// Get all elements.
		/// </summary>
		public Hashtable GetAlgorithmList()
		{
            return m_HashTable;
		}
				
		/// <summary>
		/// Returns all valid requirements for the specified manager and family.
		/// </summary>
		public ArrayList GetValidRequirements()
		{
			// This reflects the last Bind. Before any Bind, every rule is invalid.
			ArrayList validAlgorithms = new ArrayList();

			foreach(GeneralRequirement reqdAlg in m_List)
			{
				if (reqdAlg.IsValid())
				{
					validAlgorithms.Add(reqdAlg);	
				}
			}
			
			return validAlgorithms;
		}

		/// <summary>
		/// Hook for subclasses to handle extra elements; the base ignores them.
		/// </summary>
		protected virtual void NewXmlEndElement(XmlReader reqXMLReader)
		{
		}

		protected virtual void NewXmlElement(XmlReader reqXMLReader)
		{
		}

		/// <summary>
		/// Hook for subclasses to return derived requirement types.
		/// </summary>
		protected virtual GeneralRequirement NewGeneralRequirement(string name, string requires, string customRequires, string family, string options, Hashtable typeMap)
		{
			return new GeneralRequirement(name, requires, customRequires, family, options, typeMap);
		}
	}
}
