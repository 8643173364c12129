/*
 * Runs a timed exam for one chapter. Initialize picks a random set of questions for each
 * configured topic and shows one QuestionView per question. If the chapter has a time limit, it
 * also starts a countdown that turns answering on and then turns it off when the countdown ends or
 * the page disappears. The countdown loop and OnDisappearing share breakTimer. The end button
 * scores the views, works out a percentage and a pass flag, and pushes a results page.
 */
using DataBaseManager;
using WelbeTra.PageViews;

namespace WelbeTra.Pages
{
	public partial class ExamPage : ContentPage
	{
        private Chapter QuestionsChapter;
        private Question[] questions;
        private int timeLeftInSeconds;
        private List<QuestionView> questionViews;
        private bool breakTimer;
        private List<Question> selectedQuestions;

		public ExamPage()
		{
			InitializeComponent();
        }

        public void Initialize(Chapter chapter)
        {
            questionViews = new List<QuestionView>();
            QuestionsChapter = chapter;
            questions = QuestionsChapter.Questions;
            selectedQuestions = new List<Question>();
            // Needs questions and selectedQuestions set above, and fills questionViews, which
            // ExamTimer then toggles, so this must run before the timer starts.
            SelectQuestions();


            if (chapter.TimeForAnswer > 0)
            {
                breakTimer = false;
                // Minutes become seconds, for example 15 becomes 900.
                timeLeftInSeconds = chapter.TimeForAnswer * 60;
                ExamTimer(timeLeftInSeconds);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks back as handled, so only the Shell navigation up one level
            // takes place.
            Shell.Current.GoToAsync("..");
            return true;
        }

        private async void ExamTimer(int seconds)
        {
            timeLeftInSeconds = seconds;
            TimeSpan timeSpan = TimeSpan.FromSeconds(timeLeftInSeconds);
            TimeLeftLabel.Text = $"Pozostały czas: {timeSpan}";

            foreach (var questionView in questionViews)
            {
                questionView.ChangeAnsweringState(true);
            }

            while (timeLeftInSeconds > 0)
            {
                await Task.Delay(1000);
                timeLeftInSeconds -= 1;
                timeSpan = TimeSpan.FromSeconds(timeLeftInSeconds);

                // The flag is checked only after each one-second delay, so a stop takes effect
                // within a second. Answering is still switched off below after the break.
                if (breakTimer)
                {
                    break;
                }

                TimeLeftLabel.Text = $"Pozostały czas: {timeSpan}";
            }
            
            foreach (var questionView in questionViews)
            {
                questionView.ChangeAnsweringState(false);
            }
        }

        protected override void OnDisappearing()
        {
            // Lets the running countdown exit on its next tick instead of running on after the
            // page is gone.
            breakTimer = true;

            Navigation.RemovePage(this);

            base.OnDisappearing();
        }

        private void SelectQuestions()
        {
            Topic[] quesitonTopics = QuestionsChapter.TopicsConfig;

            foreach (Topic topic in quesitonTopics)
            {
                int howManyQuestionsTopicRequires = topic.NumOfQuestions;
				// Topics are matched by name, so questions whose topic name is not in the config
				// are never picked.
				List<Question> topicQuestions = questions.Where(quest => quest.QuestionTopic.TopicName == topic.TopicName).ToList();
                // Take returns fewer than required when the topic has fewer questions.
                List<Question> selectedTopicQuestions = Shuffle(topicQuestions).Take(howManyQuestionsTopicRequires).ToList();
                selectedQuestions.AddRange(selectedTopicQuestions);
            }

            foreach (var item in selectedQuestions)
            {
                var questionView = new QuestionView(item, false, 0);
                QuestionsStackPanel.Children.Add(questionView);
                questionViews.Add(questionView);
            }
        }

        /// <summary>
        /// Fisher–Yates in place: for n from Count-1 down to 1, it swaps item n with a random k in
        /// 0..n. Lists of 0 or 1 items come back unchanged.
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

        private async void EndTestBtn_Clicked(object sender, EventArgs e)
        {
            int pointsGotten = 0;
            int maxPointsToGet = questionViews.Count;
            questionViews.ForEach((questionView) => {
                if (questionView.IsQuestionGotPoint())
                {
                    pointsGotten++;
                }
            });
            // For example, 7 of 9 points gives 77.777..., which rounds to 77.8.
            float percents = MathF.Round((float)pointsGotten / maxPointsToGet * 100, 1);
            // Strictly greater, so a percentage equal to the threshold fails.
            bool passed = QuestionsChapter.PassTreshold < percents;
            // Elapsed time is the limit minus time left: for 10 minutes with 125 s left, 600 − 125
            // = 475.
            int completionTime = (int)TimeSpan.FromMinutes(QuestionsChapter.TimeForAnswer).TotalSeconds - timeLeftInSeconds;
            // Stays disabled until the push completes, so repeated taps during the awaits cannot
            // start a second push.
            EndTestBtn.IsEnabled = false;
            ResultstPage resultPage = new ResultstPage();
            // Initialize sets labels and adds views, so it runs on the page's UI thread.
            await Dispatcher.DispatchAsync(() =>
            {
                resultPage.Initialize(pointsGotten, maxPointsToGet, percents, questionViews, passed, completionTime);
            });
            await Navigation.PushAsync(resultPage);

            EndTestBtn.IsEnabled = true;
        }
	}
}
