namespace Agilent.Physics
{
	using System;

	/// <summary>
	/// Runs the verifier that a rule's CustomVerifier attribute names, in the form "Name:count"
	/// (for example "OrdinalRequirement:2"): the Agilent.Physics class of that name that implements
	/// ICustomGeneralRequirementVerifier, built with that count.
	/// </summary>
	public class CustomGeneralRequirementsHandler
	{
		private ICustomGeneralRequirementVerifier m_Verifier;

		public CustomGeneralRequirementsHandler(string customRequirement)
		{
			string[] parts = customRequirement.Split(':');
			Type verifierType = Type.GetType("Agilent.Physics." + parts[0].Trim(), true);
			m_Verifier = (ICustomGeneralRequirementVerifier)Activator.CreateInstance(verifierType, Int32.Parse(parts[1], PhysicsCulture.DefaultCulture));
		}

		public bool CheckRequirements(GeneralRequirement requirementHandler, string[] hwMgrTypesAsStrings, string[] hwNamesAsStrings, string family, string[] options)
		{
			return m_Verifier.CheckRequirements(requirementHandler, hwMgrTypesAsStrings, hwNamesAsStrings, family, options);
		}
	}
}
