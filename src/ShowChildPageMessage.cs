/*
 * Message that carries a page, built on the shared generic message base.
 */
using MagnuM.Core;
using Xamarin.Forms;

namespace MagnuM
{
	public class ShowChildPageMessage : BaseMessageT<Page>
	{
		public ShowChildPageMessage(Page page) : base(page) {}
	}
}
