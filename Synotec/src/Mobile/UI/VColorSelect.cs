/*
 * Declares an empty VLayout subclass that only calls the base constructor.
 */
using Android.Content;
using Synotec.Mobile.Presenters;

namespace Synotec.Mobile.UI
{
	public class VColorSelect : VLayout
	{
		public VColorSelect() : base()
		{
		}
	}
}
