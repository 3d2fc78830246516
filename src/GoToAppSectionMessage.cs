using MagnuM.Core;

namespace MagnuM
{
	/// <summary>
	/// Сообщение для перехода на раздел программы.
	/// </summary>
	public class GoToAppSectionMessage: BaseMessageT<AppSection>
	{
		/// <summary>
		/// Carries the target section as the message parameter sent to ManipulationPage.
		/// </summary>
		public GoToAppSectionMessage (AppSection section): base (section) {}
	}
}
