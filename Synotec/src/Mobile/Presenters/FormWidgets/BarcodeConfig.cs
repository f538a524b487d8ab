/*
 * Holds the barcode formats a scanner should accept and, only when ITF is among them and a minimum
 * length is given, the list of permitted code lengths.
 */
using System.Collections.Generic;
using System.Linq;
using ZXing;

namespace Synotec.Mobile.Presenters.FormWidgets
{
	public class BarcodeConfig
	{
		public List<BarcodeFormat> SupportedFormats { get; set; }

		public int[] AllowedLengths { get; set; } = null;

		public BarcodeConfig(List<BarcodeFormat> supportedFormats, int? minLength)
		{
			// A null or empty list falls back to the default formats, and minLength is ignored in
			// that case.
			if (supportedFormats != null && supportedFormats.Count > 0)
			{
				this.SupportedFormats = supportedFormats;

				if (minLength.HasValue && supportedFormats.Contains(BarcodeFormat.ITF))
				{
					// Example: minLength 7 yields {8, 10, 12, 14}; minLength 15 leaves nothing
					// eligible, so AllowedLengths stays null.
					var allValues = new[] { 4, 6, 8, 10, 12, 14 };
					var eligibleValues = allValues.Where(x => x >= minLength.Value);
					if (eligibleValues.Any())
					{
						this.AllowedLengths = eligibleValues.ToArray();
					}
				}
			}
			else
			{
				this.SupportedFormats = BarcodeConfig.DefaultSupportedFormats;
			}
		}

		public static BarcodeConfig Default => new BarcodeConfig(BarcodeConfig.DefaultSupportedFormats, null);

		/// <summary>
		/// A new list is built on every access, so no caller shares or mutates another's copy.
		/// </summary>
		private static List<BarcodeFormat> DefaultSupportedFormats => new List<BarcodeFormat>
		{
			BarcodeFormat.QR_CODE,
			BarcodeFormat.EAN_13,
			BarcodeFormat.EAN_8,
			BarcodeFormat.ITF,
			BarcodeFormat.UPC_A,
			BarcodeFormat.UPC_E,
			BarcodeFormat.CODE_128,
			BarcodeFormat.CODE_39,
			BarcodeFormat.PDF_417
		};
	}
}
