namespace Agilent.Physics
{
    /// <summary>
    /// The severity of a PhysicsInformation report.
    /// </summary>
    public enum InformationType
    {
        Error,
        Warning,
        Information
    }
}
