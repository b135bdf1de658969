namespace Victoria.DelegateApp.Portable.Infrastructure.Enums
{
    /// <summary>
    /// The user's role. The values follow the target choices (10 team of a delegate, 20 team of a
    /// Cdg, 30 sector of an Rs, 40 company), so that a higher role compares greater.
    /// Responsable and Manager are other names of Rs: the menu shows Demos, Contacts and
    /// Availability up to the Manager level and Affectations from the Responsable level.
    /// </summary>
    public enum DelegateType : short
    {
        None = 0,
        Delegate = 10,
        Cdg = 20,
        Rs = 30,
        Responsable = Rs,
        Manager = Rs,
        Company = 40
    }
}
