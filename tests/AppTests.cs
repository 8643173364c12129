/*
 * Drives WelbeTra's pages end to end through AppHost. Each test stores its rows with
 * VALRALINDataBase under unique names and builds a new AppHost on the login page. It then sends
 * type, tap, back and wait commands through Do, and checks the screen text returned or the page
 * and views that AppHost.Find turns up. LoggedIn and NewChapter are the shared setup, and
 * ReviewMarks reads the marks on the results page.
 */
using DataBaseManager;
using WelbeTra.Pages;
using WelbeTra.PageViews;
using WelbeTraHost;
using Xunit;
using static Tests.DataBaseTests;

namespace Tests;

// The app's pages as the stand-in host joins them. The data is stored before the host starts, and
// the host is then driven from this thread alone, as its main thread.
public class AppTests
{
	/// <summary>
	/// The expiry date lies far ahead, so the code logs in, and the unique surname keeps rows of
	/// earlier runs apart.
	/// </summary>
	static async Task<string> NewUserCode() =>
		await (await Connected()).AddUser("Ewa", Unique("Lis"), "600700800", "2040-01-01");

	static AppHost LoggedIn(string code)
	{
		AppHost host = new();
		// A new host opens on the login page, so the code goes into its first Entry before the
		// login button is tapped.
		host.Do("type " + code);
		host.Do("tap Zaloguj się");
		return host;
	}

	/// <summary>
	/// Stores a chapter in a new section, with a topic of this many questions an exam and questions
	/// whose correct answers are the given digit strings, named "Q1", "Q2", … with answers "Q1 1" to "Q1 4".
	/// </summary>
	static async Task<(string section, string chapter)> NewChapter(int timeForAnswer, int passTreshold, int numOfQuestions, params string[] correct)
	{
		VALRALINDataBase db = await Connected();
		string section = Unique("Sekcja"), chapter = Unique("Rozdział");
		await db.AddSection(section);
		await db.AddChapter(chapter, section, timeForAnswer, passTreshold);
		await db.AddTopic("T", numOfQuestions, chapter);
		for (int i = 0; i < correct.Length; i++)
		{
			// Question i gets correct[i]: NewChapter(1, 50, 2, "2", "3") makes Q1 with answer 2
			// right and Q2 with answer 3 right.
			await db.AddQuestion(NewQuestion($"Q{i + 1}", chapter, new Topic("T", numOfQuestions, chapter), correct[i]));
		}
		return (section, chapter);
	}

	/// <summary>
	/// Maps each answer's text to its correction image file, or to null when it shows none; the
	/// keys are unique because each answer text starts with its question's text.
	/// </summary>
	static Dictionary<string, string> ReviewMarks(Page results) =>
		AppHost.Find<AnswerView>(results).ToDictionary(a => a.CurrentAnswer.AnswerText, a => (a.CorrectionImage().Source as FileImageSource)?.File);

	[Fact]
	public async Task LogsInWithAValidCodeAndAlertsOnAnEmptyOrUnknownOne()
	{
		string code = await NewUserCode();
		AppHost host = new();

		string screen = host.Do("tap Zaloguj się");
		Assert.Contains("Alert: Błąd logowania: Kod logowania nie został wprowadzony [OK]", screen);
		Assert.Contains("Button: Zaloguj się\n", screen);

		host.Do("type 0000000000X");
		screen = host.Do("tap Zaloguj się");
		Assert.Contains("Alert: Błąd logowania: Nie znaleziono użytkownika. Sprawdź poprwność kodu logowania [OK]", screen);
		Assert.Contains("Button: Zaloguj się\n", screen);
		Assert.IsType<LoginPage>(host.Page);

		// The code is typed with a space after its fifth character and is still accepted.
		host.Do($"type {code[..5]} {code[5..]}");
		host.Do("tap Zaloguj się");
		Assert.IsType<SectionSelectionPage>(host.Page);
	}

	[Fact]
	public async Task ChoosingASectionListsItsChapters()
	{
		var (section, chapter) = await NewChapter(0, 50, 1, "1");
		string second = Unique("Drugi");
		await VALRALINDataBase.Instance.AddChapter(second, section, 0, 50);
		AppHost host = LoggedIn(await NewUserCode());

		host.Do("tap " + section);

		var page = Assert.IsType<ChapterSelectionPage>(host.Page);
		// Chapters are listed in the order they were added.
		Assert.Equal([chapter, second], AppHost.Find<Button>(page).Select(b => b.Text));
	}

	[Fact]
	public async Task ChoosingAChapterTakesEachTopicsNumberOfQuestionsOrAllItHas()
	{
		// Topic T asks 2 of its 3 questions, and the photo topic asks 5 but has only one, so the
		// exam holds 3 distinct questions.
		var (section, chapter) = await NewChapter(0, 50, 2, "1", "2", "3");
		VALRALINDataBase db = VALRALINDataBase.Instance;
		await db.AddTopic("Z obrazkiem", 5, chapter);
		Question withPhoto = NewQuestion("Co widać?", chapter, new Topic("Z obrazkiem", 5, chapter), "4");
		withPhoto.PhotoBytes = [1, 2, 3];
		await db.AddQuestion(withPhoto);
		AppHost host = LoggedIn(await NewUserCode());
		host.Do("tap " + section);

		string screen = host.Do("tap " + chapter);

		var exam = Assert.IsType<ExamPage>(host.Page);
		Question[] questions = AppHost.Find<QuestionView>(exam).Select(v => v.CurrentQuestion).ToArray();
		Assert.Equal(2, questions.Count(q => q.QuestionTopic.TopicName == "T"));
		Assert.Equal("Co widać?", Assert.Single(questions, q => q.QuestionTopic.TopicName == "Z obrazkiem").QuestionText);
		Assert.Equal(3, questions.DistinctBy(q => q.ID).Count());
		Assert.Contains("Image: (photo)", screen);
		// A chapter with a time of 0 shows no countdown.
		Assert.DoesNotContain("Pozostały czas", screen);
	}

	[Fact]
	public async Task EndingTheTestScoresItPassesOnlyAboveTheThresholdAndMarksTheReview()
	{
		var (section, chapter) = await NewChapter(1, 50, 2, "2", "3");
		AppHost host = LoggedIn(await NewUserCode());
		host.Do("tap " + section);
		Assert.Contains("Label: Pozostały czas: 00:01:00", host.Do("tap " + chapter));
		host.Do("tap Q1 2");
		host.Do("tap Q2 1");
		// The one-minute timer has ticked once after 1.5 seconds.
		Assert.Contains("Label: Pozostały czas: 00:00:59", host.Do("wait 1.5"));

		string screen = host.Do("tap EndTestBtn");

		var results = Assert.IsType<ResultstPage>(host.Page);
		// One of two right is 50%, which does not pass a threshold of 50.
		Assert.Contains("Label: Nie zdałeś testu\nLabel:  Uzyskałeś 1/2 punktów czyli 50%\nLabel: Uzupełnienie testu zajęło ci 00:00:01", screen);
		var marks = ReviewMarks(results);
		// The chosen right answer Q1 2 gets a check, the chosen wrong Q2 1 a cross, and the
		// unchosen right Q2 3 a check; the other five of the eight answers get no mark.
		Assert.Equal(["check.svg", "cross.svg", "check.svg"], new[] { "Q1 2", "Q2 1", "Q2 3" }.Select(a => marks[a]));
		Assert.Equal(5, marks.Values.Count(mark => mark == null));

		host.Do("back");
		host.Do("tap " + chapter);
		host.Do("tap Q1 2");
		host.Do("tap Q2 3");
		Assert.Contains("Label: Zdałeś test\nLabel:  Uzyskałeś 2/2 punktów czyli 100%", host.Do("tap EndTestBtn"));
	}

	[Fact]
	public async Task BackLeavesTheExamAndTheResults()
	{
		var (section, chapter) = await NewChapter(0, 50, 1, "1");
		AppHost host = LoggedIn(await NewUserCode());
		host.Do("tap " + section);
		host.Do("tap " + chapter);

		host.Do("back");
		Assert.IsType<ChapterSelectionPage>(host.Page);

		host.Do("tap " + chapter);
		host.Do("tap EndTestBtn");
		// Back from the results skips the exam and lands on the chapter list.
		host.Do("back");
		Assert.IsType<ChapterSelectionPage>(host.Page);
		Assert.DoesNotContain(host.Shell.Navigation.NavigationStack, p => p is ExamPage or ResultstPage);
	}
}
