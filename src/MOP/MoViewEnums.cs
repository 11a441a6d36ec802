namespace MOP
{
    /// <summary>
    /// which Music Organizer view a list or tree model belongs to
    /// </summary>
    public enum EMoView
    {
    }

    public enum EImportExport
    {
    }

    public enum EAnywhereStatus
    {
    }
}
