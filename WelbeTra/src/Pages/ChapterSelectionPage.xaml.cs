/*
 * Lists a section's chapters as buttons; a tap loads that chapter from the database and pushes an
 * ExamPage for it. Initialize must be awaited after construction and returns false without adding
 * buttons when the section has no chapters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataBaseManager;
using Microsoft.IdentityModel.Tokens;

namespace WelbeTra.Pages
{
    public partial class ChapterSelectionPage : ContentPage
	{
		private List<Button> _buttons;
		public ChapterSelectionPage()
		{
			InitializeComponent();
			_buttons = [];
		}

		public async Task<bool> Initialize(string sectionName)
		{
			string[] chapters = await VALRALINDataBase.Instance.GetChaptersName(sectionName);

            if (chapters.Length == 0)
				return false;

			_buttons.Clear();
			foreach(var chapter in chapters)
			{
				var button = CreateChapterButton(chapter);

				ChapterStackPanel.Children.Add(button);
				button.Clicked += async (s, ev) =>
				{
					// All chapter buttons are disabled while loading so that a second tap cannot
					// start another load, and they are re-enabled after the page is pushed.
					_buttons.ForEach(b => b.IsEnabled = false);	
					if(s is Button b)
					{
						LoadingIndicator.IsRunning = true;
                        // The button caption is the chapter name and serves as the lookup key.
                        string chapterName = b.Text;
						ExamPage examPage = new ExamPage();

						Chapter selectedChapter = await VALRALINDataBase.Instance.GetChapter(chapterName);

						examPage.Initialize(selectedChapter);
						await Navigation.PushAsync(examPage);
                        LoadingIndicator.IsRunning = false;
                    }
					_buttons.ForEach(b => b.IsEnabled = true);

                };

				_buttons.Add(button);
			}

			return true;
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the back press as handled after popping this page.
			Navigation.PopAsync();

			return true;
		}

		private Button CreateChapterButton(string chapterName)
		{
			Button button = new Button();

			button.Margin = 10;
			button.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#2b2d31");
			button.TextColor = Microsoft.Maui.Graphics.Color.FromArgb("#f0f1f3");

			button.Background = Microsoft.Maui.Graphics.Color.FromArgb("#2b2d31");

			button.Text = chapterName;


			button.FontSize = 20;

			return button;
		}
	}
}
