/*
 * Checks how requirement rules decide which algorithms the hardware supports. In these rules +
 * means and, | means or, ! means not, and a name found in the type map stands for its own
 * expression. The factory test writes the rules and their schema under TestRegistry.HardwarePath
 * after TestRegistry.Prepare, builds the rules once, and then binds two hardware setups to see
 * which rules pass. The other tests evaluate single GeneralRequirement objects against types,
 * board names, family and options.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Agilent.Physics;
using Xunit;

public class RequirementsTests
{
    /// <summary>
    /// Swept has two rules, each judged on its own. One needs an LO type of LO1 or LO2 plus RF, and
    /// the other needs IF. Unknown is the element the schema rejects.
    /// </summary>
    private const string Rules = @"<?xml version=""1.0""?>
<AlgorithmManager xmlns=""http://tempuri.org/GenovaAlgorithmManager.xsd"">
  <Algorithm name=""Swept"">
    <Type name=""LO"">
      <type>LO1|LO2</type>
    </Type>
    <Requires>LO+RF</Requires>
  </Algorithm>
  <Algorithm name=""Swept"">
    <Requires>IF</Requires>
  </Algorithm>
  <Algorithm name=""NoIF"">
    <Requires>!IF</Requires>
    <Family>MXA|EXA</Family>
  </Algorithm>
  <Algorithm name=""NotPXA"">
    <Family>!PXA</Family>
  </Algorithm>
  <Algorithm name=""Option"">
    <Requires>RF</Requires>
    <Options>B25|B40</Options>
  </Algorithm>
  <Algorithm name=""TwoRF"">
    <Requires CustomVerifier=""OrdinalRequirement:2"">RF</Requires>
  </Algorithm>
  <Algorithm name=""ThreeRF"">
    <Requires CustomVerifier=""OrdinalRequirement:3"">RF</Requires>
  </Algorithm>
  <Algorithm name=""Unchecked"">
    <Unknown />
    <Requires>true</Requires>
  </Algorithm>
</AlgorithmManager>";

    [Fact]
    public void FactoryBuildsValidatesAndBindsRules()
    {
        TestRegistry.Prepare();
        // Build checks the rules against this schema, which is what reports the Unknown element
        // below.
        File.WriteAllText(TestRegistry.HardwarePath + "GenovaAlgorithmManager.xml", Rules);
        File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "GenovaAlgorithmManager.xsd"), TestRegistry.HardwarePath + "GenovaAlgorithmManager.xsd", true);
        HadsErrorBuilder.Instance.Clear();

        var factory = new RequirementsFactory("Algorithm");
        factory.Build();
        // The rules file is closed once read, so it can be written again at once.
        File.WriteAllText(TestRegistry.HardwarePath + "GenovaAlgorithmManager.xml", Rules);

        // The one element the shipped schema rejects is reported, and the rules after it still load.
        PhysicsInformation problem = HadsErrorBuilder.Instance.PhysicsInformation.Single();
        Assert.Equal(34, problem.Number);
        Assert.Equal(InformationType.Error, problem.Severity);
        Assert.Contains("Unknown", problem.OptionalText);
        HadsErrorBuilder.Instance.Clear();

        // The setup is types LO2, boards RF_A and RF_B, family MXA and option B40. Here only
        // ThreeRF and Swept's IF rule fail. The name list still marks Swept valid, and
        // GetValidRequirements returns the passing rules in file order.
        factory.Bind(new[] { "LO2" }, new[] { "RF_A", "RF_B" }, "MXA", new[] { "B40" });
        Hashtable list = factory.GetAlgorithmList();
        Assert.Equal(new[] { "NoIF", "NotPXA", "Option", "Swept", "TwoRF", "Unchecked" },
            list.Keys.Cast<string>().Where(k => (bool)list[k]).OrderBy(k => k));
        Assert.False((bool)list["ThreeRF"]);
        Assert.Equal(new[] { "Swept", "NoIF", "NotPXA", "Option", "TwoRF", "Unchecked" },
            factory.GetValidRequirements().Cast<GeneralRequirement>().Select(r => r.Name));

        // The setup is LO1, RF_A and IF_B on a PXA without options. Both Swept rules pass. NoIF
        // fails because IF is present, NotPXA because the family is PXA, Option because neither
        // B25 nor B40 is fitted, and TwoRF because there is one RF board. Unchecked passes
        // besides.
        factory.Bind(new[] { "LO1" }, new[] { "RF_A", "IF_B" }, "PXA", new string[0]);
        Assert.Equal(new[] { "Swept", "Swept", "Unchecked" }, factory.GetValidRequirements().Cast<GeneralRequirement>().Select(r => r.Name));
    }

    /// <summary>
    /// Builds one rule with no custom verifier and a type map in which LO means LO1 or no LO2, and
    /// FE means both FE1 and FE2. It then checks the rule against the given hardware.
    /// </summary>
    private static bool Valid(string requires, string family, string options, string[] types, string[] names, string chassisFamily, params string[] chassisOptions)
    {
        var map = new Hashtable { { "LO", "LO1|!LO2" }, { "FE", "FE1+FE2" } };
        var requirement = new GeneralRequirement("rule", requires, null, family, options, map);
        requirement.CheckRequirements(types, names, chassisFamily, chassisOptions);
        return requirement.IsValid();
    }

    [Fact]
    public void GeneralRequirementExpressions()
    {
        string[] none = new string[0];
        string[] rf = { "rf_main" };
        // The board rf_main counts as RF, so names match without regard to case.
        Assert.False(Valid("RF+IF", null, null, none, rf, "MXA"));
        Assert.True(Valid("RF|IF", null, null, none, rf, "MXA"));
        Assert.False(Valid("!RF", null, null, none, rf, "MXA"));
        Assert.True(Valid("!IF+RF", null, null, none, rf, "MXA"));

        // Type maps: LO is LO1 or no LO2; FE needs FE1 and FE2.
        Assert.True(Valid("LO", null, null, new[] { "LO1", "LO2" }, none, "MXA"));
        // LO2 alone fails both sides of LO1|!LO2, while with no types at all !LO2 holds and LO is
        // met.
        Assert.False(Valid("LO", null, null, new[] { "LO2" }, none, "MXA"));
        Assert.True(Valid("LO", null, null, none, none, "MXA"));
        Assert.False(Valid("FE", null, null, new[] { "FE1" }, none, "MXA"));
        Assert.True(Valid("FE+RF", null, null, new[] { "FE2", "FE1" }, rf, "MXA"));

        // Family names ignore case, as option names do below. A failing family fails the rule even
        // when its Requires holds.
        Assert.True(Valid(null, "mxa|EXA", null, none, none, "MXA"));
        Assert.False(Valid("RF", "PXA", null, none, rf, "MXA"));
        Assert.True(Valid(null, "!PXE", null, none, none, "MXA"));
        Assert.False(Valid(null, "!PXE", null, none, none, "PXE"));

        Assert.True(Valid(null, null, "B25+B40", none, none, "MXA", "b25", "B40"));
        Assert.False(Valid(null, null, "B25+B40", none, none, "MXA", "B40"));
        Assert.False(Valid(null, null, "!B25", none, none, "MXA", "B25"));
        // An option name inside a longer one stays whole when the shorter is replaced.
        Assert.True(Valid(null, null, "B2+B25", none, none, "MXA", "B2", "B25"));
        Assert.True(Valid("true", null, null, none, none, "MXA"));
    }

    [Fact]
    public void OrdinalRequirementCountsEachMatchedBoard()
    {
        // OrdinalRequirement:2 needs exactly two boards for each named part: two RF and two IF
        // pass, three RF fail, and two RF with no IF fail. The same object is checked again each
        // time, and each check replaces the earlier result.
        var requirement = new GeneralRequirement("rule", "RF+IF", "OrdinalRequirement:2", null, null, new Hashtable());
        requirement.CheckRequirements(new string[0], new[] { "RF_A", "RF_B", "IF_A", "IF_B" }, "MXA", new string[0]);
        Assert.True(requirement.IsValid());
        Assert.Equal(new[] { "RF", "IF" }, requirement.MatchedHardwareNames);

        requirement.CheckRequirements(new string[0], new[] { "RF_A", "RF_B", "RF_C", "IF_A", "IF_B" }, "MXA", new string[0]);
        Assert.False(requirement.IsValid());
        requirement.CheckRequirements(new string[0], new[] { "RF_A", "RF_B" }, "MXA", new string[0]);
        Assert.False(requirement.IsValid());
    }
}
