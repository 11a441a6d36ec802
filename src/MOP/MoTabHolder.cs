/*
 * Static slots that hold one music organizer and one tab logic object.
 */
namespace MOP
{
	public class MoTabHolder
	{
		public static ManagedInterfaces.IMusicOrganizerManaged MusicOrganizerManaged { get; set; }

		public static IMoTabBusinessLogic MoTabBusinessLogic { get; set; }
	}
}
