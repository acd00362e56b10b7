namespace Agilent.Physics
{
    /// <summary>
    /// A report as HadsErrorBuilder keeps it: the managed id of the thread that made it, and
    /// whether it is a construction fault.
    /// </summary>
    public class HadsErrorContainer
    {
        public HadsErrorContainer(int owner, bool isConstruction, PhysicsInformation info)
        {
            Owner = owner;
            IsConstruction = isConstruction;
            Info = info;
        }

        public int Owner { get; private set; }
        public bool IsConstruction { get; private set; }
        public PhysicsInformation Info { get; private set; }
    }
}
