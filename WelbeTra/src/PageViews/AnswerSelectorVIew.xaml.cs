/*
 * Shows four answer choices for one question and tracks which one the user picked. Initialize
 * binds answer keys 1 to 4 to the four AnswerView children, may shuffle their on-screen order, and
 * in result mode disables clicking and marks the correct and chosen answers with images. Each
 * AnswerView forwards its click to SelectAnswer, which keeps one highlighted view;
 * GetSelectedAnswer then reports that view's 1-based key, or 0 if none is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataBaseManager;

namespace WelbeTra.PageViews
{
    public partial class AnswerSelectorVIew : ContentView
	{
		/// <summary>
		/// Fixed order, first to fourth, that ties each view to answer key index plus one; it is
		/// not changed by shuffling.
		/// </summary>
		private readonly AnswerView[] AnswerViews;
		public Question ParentQuestion;
		public Dictionary<byte, Answer> Answers;
		public AnswerSelectorVIew()
		{
			InitializeComponent();
			AnswerViews = new AnswerView[4];
			Answers = new Dictionary<byte, Answer>();
		}

		public void Initialize(Dictionary<byte, Answer> answers, bool initializeAsResult, byte selectedAnswer, Question question)
		{
			this.Answers = answers;
			AnswerViews[0] = FirstAnswer;
			AnswerViews[1] = SecondAnswer;
			AnswerViews[2] = ThirdAnswer;
			AnswerViews[3] = FourthAnswer;

			ParentQuestion = question;

            for (byte i = 0; i < AnswerViews.Length; i++)
			{
				// Key i+1 goes to view i, so key 1 is FirstAnswer; a missing key yields the
				// dictionary's default value.
				AnswerViews[i].Initialize(answers.GetValueOrDefault((byte)(i+1)), this);
			}

			// Only the stack's child order is shuffled, so the displayed position changes while
			// AnswerViews and the key mapping stay the same.
			List<IView> answerList = ParentQuestion.ShuffleQuestions ? Shuffle(AnswersStackPanel.Children.ToList()) : [.. AnswersStackPanel.Children];

			AnswersStackPanel.Children.Clear();
			answerList.ForEach(answer =>
			{
				AnswersStackPanel.Children.Add(answer);
			});

			if (initializeAsResult)
			{
                ChangeAnsweringState(false);
                bool isCorrectAnswerSelected = false;

				// Sets the flag only if the entry with the selected key is marked correct.
				foreach(var answer in answers)
				{
					if(answer.Value.IsCorrect && answer.Key == selectedAnswer)
					{
						isCorrectAnswerSelected = true;
					}
				}

				foreach(var answerView in AnswerViews)
				{
					if (answerView.CurrentAnswer.IsCorrect)
					{
						answerView.SetCorrectionImage(ImageSource.FromFile("check.svg"));
					}
				}

				// A selectedAnswer of 0 means no choice, so no cross is drawn and no index is
				// computed; for example, 3 maps to AnswerViews[2].
				if (!isCorrectAnswerSelected)
				{
                    if(selectedAnswer > 0)
                        AnswerViews[selectedAnswer - 1].SetCorrectionImage("cross.svg");
                }
				else
				{
					AnswerViews[selectedAnswer - 1].SetCorrectionImage(ImageSource.FromFile("check.svg"));
                }

                if(selectedAnswer > 0)
				    AnswerViews[selectedAnswer - 1].SetSelection(true);
			}
        }

		/// <summary>
		/// Returns the key of the first selected view by array order, not by on-screen order.
		/// </summary>
		public byte GetSelectedAnswer()
		{
			for(byte i = 0; i < AnswerViews.Length; i++)
			{
				if(AnswerViews[i].GetIsSelected())
				{
					return (byte)(i+1);
				}
			}

			return 0;
		}

		public void ChangeAnsweringState(bool answersActive)
		{
			foreach(var answer in AnswerViews)
			{
				answer.ChangeClickDetectorBtnActive(answersActive);
            }
		}

		/// <summary>
		/// Fisher–Yates shuffle done in place; the same list is returned. With 4 items, the first
		/// pass swaps index 3 with a random index from 0 to 3.
		/// </summary>
		public static List<T> Shuffle<T>(List<T> list)
		{
			Random rng = new Random();
			int n = list.Count;

			while (n > 1)
			{
				n--;
				int k = rng.Next(n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}

			return list;
		}

		/// <summary>
		/// Clears every view first so that at most one answer stays selected.
		/// </summary>
		public void SelectAnswer(AnswerView answer)
		{
            foreach (var answerView in AnswerViews)
			{
				answerView.IsSelected = false;
				answerView.SetSelection(false);
			}

			answer.IsSelected = true;
            answer.SetSelection(true);
        }
	}
}
