namespace AutoRip
{
    // implemented by RTBusinessLogic; nothing is called through it
    public interface IRadioBussinessLogic
    {
    }
}
