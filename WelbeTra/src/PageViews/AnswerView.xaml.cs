/*
 * A single answer row that shows the answer text, forwards taps to its parent selector, and
 * exposes a selection flag, a background highlight and a correctness image, all driven by the
 * selector.
 */
using DataBaseManager;
using System;

namespace WelbeTra.PageViews
{
    public partial class AnswerView : ContentView
	{
		public bool IsSelected;
		public Answer CurrentAnswer;
		public AnswerSelectorVIew ParentSelector;
        public AnswerView()
		{
			InitializeComponent();
		}

		public void Initialize(Answer answer, AnswerSelectorVIew parentSelector)
		{
			CurrentAnswer = answer;

			AnswerTextLabel.Text = answer.AnswerText;

			ParentSelector = parentSelector;
		}

		private void ClickDetectorBtn_Clicked(object sender, EventArgs e)
		{
			// The selector clears the other views before marking this one.
			ParentSelector.SelectAnswer(this);
		}

		public bool GetIsSelected()
		{
			return IsSelected;
		}

		public void ChangeClickDetectorBtnActive(bool isActive)
		{
			ClickDetectorBtn.IsEnabled = isActive;
		}

		public void SetCorrectionImage(ImageSource image)
		{
			CorrectStatusImage.Source = image;
		}

		public Microsoft.Maui.Controls.Image CorrectionImage()
		{
			return CorrectStatusImage;
		}

        public void SetSelection(bool isSelected)
        {
			// The selected row gets the darker background.
			ParentBorder.BackgroundColor = isSelected == false ? Color.FromArgb("#2b2d31") : Color.FromArgb("#1e1f22");
        }
    }
}
