namespace Agilent.Physics
{
    /// <summary>
    /// One report: its catalogue number, type and text, the caller's optional text, and its
    /// severity.
    /// </summary>
    public class PhysicsInformation
    {
        public PhysicsInformation(int number, string type, string text, string optionalText, InformationType severity)
        {
            Number = number;
            Type = type;
            Text = text;
            OptionalText = optionalText;
            Severity = severity;
        }

        public int Number { get; private set; }
        public string Type { get; private set; }
        public string Text { get; private set; }
        public string OptionalText { get; private set; }
        public InformationType Severity { get; private set; }
    }
}
