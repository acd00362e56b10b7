/*
 * Keeps one path for the process through a lazily created Instance, and the path can be set only
 * once.
 */
namespace Agilent.Physics
{
	using System;

	/// <summary>
	/// Holds the physics path, which can be set only once.
	/// </summary>
	public class PhysicsPath
	{
		private string m_PhysicsPath;
		private static PhysicsPath m_Instance;

		public PhysicsPath()
		{
		}

		public static PhysicsPath Instance 
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new PhysicsPath();
				}
			return m_Instance;
			}
		}

		public string Path
		{
			get
			{

				return m_PhysicsPath;
			}

			set
			{
				// Assigning null leaves the path unset, so a later assignment still works; any
				// assignment after a non-null value throws.
				if (m_PhysicsPath == null)
				{
					m_PhysicsPath = value;
				}
				else
				{
					throw (new System.Exception("Path already initialized"));
				}
			}
		}
	}
}
