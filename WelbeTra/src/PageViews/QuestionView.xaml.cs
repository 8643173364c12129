/*
 * Displays one question's text, optional photo and answer selector, and checks the user's pick
 * against the question's correct answers.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.IdentityModel.Tokens;
using DataBaseManager;
using System;
using System.Linq;

namespace WelbeTra.PageViews
{
    public partial class QuestionView : ContentView
	{
		public Question CurrentQuestion;
		/// <summary>
		/// selectedAnswer is the 1-based answer key shown as chosen in result mode; 0 means none.
		/// </summary>
		public QuestionView(Question question, bool initializeAsResult = false, byte selectedAnswer = 0)
		{
			InitializeComponent();

			CurrentQuestion = question;
			QuestionTextLabel.Text = question.QuestionText;

			// The photo is converted only when bytes are present, otherwise the image stays
			// without a source.
			if (!question.PhotoBytes.IsNullOrEmpty())
			{
				ByteArrayToImageSourceConverter converter = new ByteArrayToImageSourceConverter();
                PhotoContainerImage.Source = converter.ConvertFrom(question.PhotoBytes);	
            }

			// Result mode and the stored selection key are passed on so the selector can lock
			// input and draw the check and cross marks.
			QuestionAnswerSelector.Initialize(CurrentQuestion.Answers, initializeAsResult, selectedAnswer, CurrentQuestion);
		}

		public bool IsQuestionGotPoint()
		{
			var selectedAnswer = QuestionAnswerSelector.GetSelectedAnswer();

			// When nothing is selected the key is 0, so the point depends on whether
			// CorrectAnswers holds 0.
			if(CurrentQuestion.CorrectAnswers.Contains(selectedAnswer))
			{
				return true;
			}

			return false;
		}

		public AnswerSelectorVIew GetAnswerSelector()
		{
			return QuestionAnswerSelector;
		}

		public void ChangeAnsweringState(bool canAnswer)
		{
			QuestionAnswerSelector.ChangeAnsweringState(canAnswer);
		}
	}
}
