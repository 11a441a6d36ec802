/*
 * Bindable progress state: the operation and sub-operation texts, whether the indicator and its
 * cancel button are visible, and the position Pos against Max. Each setter goes through
 * SetAndNotify with its own property name.
 */
using ManagedInterfaces;

namespace MOP
{
	public class MoProgressViewModel : BindableObject
	{
		/// <summary>
		/// Both texts start as empty strings, not null.
		/// </summary>
		string opText = string.Empty;
		public string OpText { get { return opText; } set { SetAndNotify(ref opText, value, "OpText"); } }

		string subOpText = string.Empty;
		public string SubOpText { get { return subOpText; } set { SetAndNotify(ref subOpText, value, "SubOpText"); } }

		//progress indication when building library
		protected bool isVisible;
		public bool IsVisible { get { return isVisible; } set { SetAndNotify(ref isVisible, value, "IsVisible"); } }

		double pos;
		public double Pos { get { return pos; } set { SetAndNotify(ref pos, value, "Pos"); } }

		double max;
		public double Max { get { return max; } set { SetAndNotify(ref max, value, "Max"); } }

		bool isCancelButtonVisible;
		public bool IsCancelButtonVisible { get { return isCancelButtonVisible; } set { SetAndNotify(ref isCancelButtonVisible, value, "IsCancelButtonVisible"); } }
	}
}
