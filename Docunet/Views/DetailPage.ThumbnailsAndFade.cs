/*
 * Shows, hides and scrolls the detail page's thumbnail strip and fades its web view.
 * ShowThumbnails follows the view model's ViewingThumbnails flag: it either reveals the thumbnail
 * frame, loads thumbnails if none exist and selects the current page's thumbnail, or calls
 * HideThumbnails. RescrollThumbList scrolls the tab list after a short wait, and the two fade
 * helpers animate the web view's opacity and log failures instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Docunet.Views
{
	public partial class DetailPage : ContentPage, IDestructible
	{
		private async void RescrollThumbList(int index)
		{
			await Task.Delay(100);
			var count = this.TabList?.DataSource?.Items?.Count();
			// count is a nullable int, so if the list, its source or its items are null the
			// comparison is false and nothing scrolls; with 5 items, index 4 scrolls but index 5
			// does not.
			if (index > -1 && index < count)
			{
				this.TabList?.LayoutManager?.ScrollToRowIndex(index, Syncfusion.ListView.XForms.ScrollToPosition.Start, true);
			}
		}
		
		private async void ShowThumbnails()
		{
			try
			{
				//Ensure thumbnails shown

				if (this.DetailPageViewModel.ViewingThumbnails)
				{
					if (!this.ThumbnailContainerFrame.IsVisible)
					{
						this.ThumbnailContainerFrame.InputTransparent = false;
						// Dropping opacity to 0 before making the frame visible means the later
						// fade to 1 animates in from transparent.
						await this.ThumbnailContainerFrame.FadeTo(0, 125);
						this.ThumbnailContainerFrame.IsVisible = true;
					}

					if (this.DetailPageViewModel != null)
					{
						//Fetch thumbnails if they aren't already there
						if (this.DetailPageViewModel.PdfThumbnails.Count == 0)
						{
							await this.DetailPageViewModel.ResetCurrentThumbnails();
						}

						// Both indexes are checked against the thumbnail count so the indexer
						// below cannot go out of range.
						if (this.DetailPageViewModel.PdfThumbnails.Count > this.DetailPageViewModel.PageIndex &&
							this.DetailPageViewModel.PdfThumbnails.Count > (int) this.DetailPageViewModel.CurrentPositionPageIndex &&
							this.ThumbnailContainer.SelectedItem !=
							this.DetailPageViewModel.PdfThumbnails[(int) this.DetailPageViewModel.CurrentPositionPageIndex])
						{
							this.ThumbnailContainer.SelectedItem =
								this.DetailPageViewModel.PdfThumbnails[
									(int) this.DetailPageViewModel.CurrentPositionPageIndex];

							if (!IsItemInView((int) this.DetailPageViewModel.PageIndex + 1))
							{
								await Task.Delay(200);
								this.ThumbnailContainer.LayoutManager.ScrollToRowIndex(
									(int) this.DetailPageViewModel.PageIndex, true);
							}
						}

						await this.ThumbnailContainerFrame.FadeTo(1, 250);
						this.ThumbnailContainerFrame.InputTransparent = false;
					}
				}
				else
				{
					HideThumbnails();
				}
			}
			catch (Exception e)
			{
				// This method is async void, so any error is logged here, since callers cannot
				// await it.
				this.DetailPageViewModel?.LoggerFacade.LogException(e, "Exception in ShowThumbnails");
			}
		}
				
		async Task FadeInWebView()
		{
			try
			{
				await DocunetWebview.FadeTo(1, 250);
			}
			catch (Exception e)
			{
				DetailPageViewModel?.LoggerFacade.LogException(e, "Fade in web view");
			}
		}
		
		async Task FadeOutWebView()
		{
			try
			{
				await DocunetWebview.FadeTo(0, 166);
			}
			catch (Exception e)
			{
				DetailPageViewModel?.LoggerFacade.LogException(e, "Fade out web view");
			}
		}
	}
}
