/*
 * Shows a single image, taking its title and file path from the first two navigation parameters.
 */
namespace Synotec.Mobile.Presenters
{
	public class ImageDisplayPR : PagePresenterBase<object, Pages.ImageDisplayVPage>
	{
		public bool IsImageValid => !string.IsNullOrEmpty(ImagePath) && AppConfig.FileSystem.FileExists(ImagePath);
		public string ImagePath = string.Empty;

		protected override void InitialiseModel(params object[] parameters)
		{
			// The "as" casts turn non-string parameters into null, so IsImageValid is then false.
			Title = parameters[0] as string;
			ImagePath = parameters[1] as string;
		}

		protected override void InitialisePage()
		{
			base.InitialisePage();
			Page.Image.Set(path: ImagePath);
		}

		protected override bool CanShowForceSync => false;
	}
}
