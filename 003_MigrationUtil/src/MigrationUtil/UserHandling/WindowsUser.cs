namespace MigrationUtil.UserHandling
{
    /// <summary>
    /// A local user account of this machine.
    /// </summary>
    internal class WindowsUser
    {
        public string Name { get; set; }
    }
}
