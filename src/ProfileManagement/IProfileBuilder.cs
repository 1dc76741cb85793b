namespace ProfileManagement
{
    /// <summary>
    /// Builds a profile from the program's current setup; a ProfileManager uses it to create the
    /// default profile on first start.
    /// </summary>
    public interface IProfileBuilder<T, K> where T : class where K : class
    {
        ProfileManagerProfile<T, K> BuildProfileFromCurrentSetup();
    }
}
