namespace MigrationUtil.UserHandling
{
    /// <summary>
    /// A user listed in the export file of users and groups.
    /// </summary>
    internal class XmlUser
    {
        public string UserName { get; set; }
    }
}
