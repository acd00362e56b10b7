/*
 * Reads every value under HKLM SOFTWARE\AGILENT\SA\PHYSICS once, in the constructor, into a
 * hashtable guarded by m_regKeysAccessLock. The typed getters read only that cached copy, so
 * registry changes made elsewhere after construction are not seen. SetStringSAPhysicsRegistryValue
 * writes both the registry and the cache. GetRegistryValue reads any HKLM subkey directly, without
 * the cache.
 */
namespace Agilent.Physics
{
	using System;
	using System.Collections;
	using Microsoft.Win32;

	public class RegistryAccess
	{
		static private RegistryAccess m_Instance;
		private Hashtable m_saPhysicsRegKeys;
		private object m_regKeysAccessLock;

		/// <summary>
		/// The first access runs the constructor, which reads the registry.
		/// </summary>
		public static RegistryAccess Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new RegistryAccess();
				}
				return m_Instance;
			}
		}

		public RegistryAccess()
		{
			RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AGILENT\SA\PHYSICS");
			m_regKeysAccessLock = new Object();

			// If the key is missing or has no values, m_saPhysicsRegKeys stays null and every
			// cached lookup returns null until a value is set.
			if (key != null)
			{
				try
				{
					string[] valueNames = key.GetValueNames();
					if (valueNames != null && valueNames.Length > 0)
					{
						System.Threading.Monitor.Enter(m_regKeysAccessLock);
						m_saPhysicsRegKeys = new Hashtable();
						foreach (string vName in valueNames)
						{
							// Values with an empty name (the key's default value) and values that
							// read as null are left out of the cache.
							if (vName.Length > 0)
							{
								Object o = key.GetValue(vName);
								if (o != null)
								{
									m_saPhysicsRegKeys.Add(vName, o);
								}
							}
						}
						System.Threading.Monitor.Exit(m_regKeysAccessLock);
					}
				}
				finally
				{
					key.Close();
				}
			}
		}

		public bool SetStringSAPhysicsRegistryValue(string name, string value)
		{
			// Returns false if the key cannot be opened or SetValue throws; the cache is then left
			// unchanged, because it is updated only after SetValue succeeds.
			RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\AGILENT\SA\PHYSICS", RegistryKeyPermissionCheck.ReadWriteSubTree);

			if (key != null)
			{
				try
				{
					lock (m_regKeysAccessLock)
					{
						key.SetValue(name, value);
						// The cached copy is updated along with the registry, so later cached
						// reads see this value; a key that had no values gets its copy here.
						if (m_saPhysicsRegKeys == null)
						{
							m_saPhysicsRegKeys = new Hashtable();
						}
						m_saPhysicsRegKeys[name] = value;
						return true;
					}
				}
				catch
				{
					return false;
				}
				finally
				{
					key.Close();
				}
			}
			return false;
		}


		/// <summary>
		/// The subKey path is taken relative to HKLM. Returns null when either the subkey or the
		/// value is missing.
		/// </summary>
		public object GetRegistryValue(string subKey, string keyName)
		{
			object returnValue = null;
			RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
			
			if (key != null)
			{
				try
				{
					returnValue = key.GetValue(keyName);
				}
				finally
				{
					key.Close();
				}
			}
			return returnValue; 
		}

		public object GetSAPhysicsRegistryValue(string keyName)
		{
			object returnValue = null;
			System.Threading.Monitor.Enter(m_regKeysAccessLock);
			if (m_saPhysicsRegKeys != null && m_saPhysicsRegKeys.ContainsKey(keyName))
			{
				returnValue = m_saPhysicsRegKeys[keyName];
			}
			System.Threading.Monitor.Exit(m_regKeysAccessLock);
			return returnValue; 
		}

		public bool GetBoolSAPhysicsRegistryValue(string keyName)
		{
			bool returnValue = false;
			object ret = this.GetSAPhysicsRegistryValue(keyName);
			if (ret != null)
			{
				string strVal = ret.ToString();
				// The comparison is case-sensitive: a DWORD 0 becomes "0" and gives false, but a
				// string "False" gives true.
				if (strVal != null && !strVal.Equals("0") && !strVal.Equals("false"))
				{
					returnValue = true;
				}
			}
			return returnValue;
		}
		
		public string GetStringSAPhysicsRegistryValue(string keyName)
		{
			string returnValue = null;
			object ret = this.GetSAPhysicsRegistryValue(keyName);
			if (ret != null)
			{
				// Non-string values are converted with ToString, so a DWORD 5 comes back as "5".
				returnValue = ret.ToString();
			}
			return returnValue;
		}
	}
}
