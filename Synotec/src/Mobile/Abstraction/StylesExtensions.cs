/*
 * Adjusts a medium font size by the style's size name: with medSize 16 and offset 2, Small gives
 * 14, Large gives 18, and anything else gives 16.
 */
using Android.Graphics;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Mobile.Abstraction
{
	public static class StylesExtensions
	{
		private const string SMALL = "Small";
		private const string LARGE = "Large";

		public static int GetFontSize(this ScreenDesignFontStyle style, int medSize, int offset)
		{
			if(style.Size.ToString() == SMALL)
			{
				return medSize - offset;
			}
			else if(style.Size.ToString() == LARGE)
			{
				return medSize + offset;
			}

			return medSize;
		}
	}
}
