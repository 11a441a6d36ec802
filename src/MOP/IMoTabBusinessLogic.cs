namespace MOP
{
    /// <summary>
    /// business logic of the Music Organizer tab (implemented by the host)
    /// </summary>
    public interface IMoTabBusinessLogic
    {
    }
}
