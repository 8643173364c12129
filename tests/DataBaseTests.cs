/*
 * Tests VALRALINDataBase against the database it connects to, one operation at a time. Each test
 * first makes sure of a connection and stores rows under names made unique by Unique. It then
 * calls the method under test and reads the result back through getters such as GetUsers,
 * GetSections and GetChapter. After failing calls it checks that IsBusy is false and that the next
 * call still works. Unique, Connected and NewQuestion are also the setup helpers of AppTests.
 */
using DataBaseManager;
using Xunit;

// VALRALINDataBase is one instance over one connection, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class DataBaseTests
{
	/// <summary>
	/// Every test instance holds the same singleton.
	/// </summary>
	readonly VALRALINDataBase db = VALRALINDataBase.Instance;

	// Names are new on every run, so tests never meet each other's rows.
	internal static string Unique(string name) => $"{name} {Guid.NewGuid():N}";

	/// <summary>
	/// Failing here stops a test at the connection instead of at a later, less clear call.
	/// </summary>
	internal static async Task<VALRALINDataBase> Connected()
	{
		Assert.True((await VALRALINDataBase.Instance.WhaitForConnect()).Key);
		return VALRALINDataBase.Instance;
	}

	/// <summary>
	/// Answer i reads "{text} {i}" and is correct when the correct string holds the digit i: "13"
	/// marks answers 1 and 3.
	/// </summary>
	internal static Question NewQuestion(string text, string chapter, Topic topic, string correct)
	{
		Dictionary<byte, Answer> answers = [];
		for (byte i = 1; i <= 4; i++)
		{
			answers.Add(i, new Answer($"{text} {i}", correct.Contains(i.ToString())));
		}
		return new Question(text, answers, topic, chapter, false);
	}

	[Fact]
	public async Task ConnectsAndReportsAServerThatIsNotThere()
	{
		string host = Environment.GetEnvironmentVariable("QUIZ_DB_HOST");
		// The connect is expected to fail with no server at this address. The old value is
		// restored before any assert can throw, and the second WhaitForConnect then connects
		// again.
		Environment.SetEnvironmentVariable("QUIZ_DB_HOST", "127.0.0.2");
		var failed = await db.WhaitForConnect();
		Environment.SetEnvironmentVariable("QUIZ_DB_HOST", host);

		Assert.False(failed.Key);
		Assert.NotNull(failed.Value);
		// A failed connect leaves the instance not busy, so later calls can run.
		Assert.False(db.IsBusy);
		var connected = await db.WhaitForConnect();
		Assert.True(connected.Key, connected.Value?.Message);
	}

	[Fact]
	public async Task LogsInOnlyWithAKnownCodeThatHasNotExpired()
	{
		await Connected();
		string today = DateTime.Today.ToString("yyyy-MM-dd");
		string yesterday = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
		string code = await db.AddUser("Jan", Unique("Kowalski"), "123456789", DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"));

		Assert.Equal(new KeyValuePair<bool, string>(true, ""), await db.LogIn(code));
		// A licence that ends today still logs in; one that ended yesterday is refused.
		Assert.True((await db.LogIn(await db.AddUser("Jan", Unique("Nowak"), "1", today))).Key);
		Assert.Equal(new KeyValuePair<bool, string>(false, "Twoja licencja straciła ważność."),
			await db.LogIn(await db.AddUser("Jan", Unique("Stary"), "1", yesterday)));
		Assert.Equal(new KeyValuePair<bool, string>(false, "Nie znaleziono użytkownika. Sprawdź poprwność kodu logowania"),
			await db.LogIn("0000000000X"));
	}

	[Fact]
	public async Task AddsFindsEditsAndDeletesUsers()
	{
		await Connected();
		string surname = Unique("Kowalska");
		string code = await db.AddUser("Anna", surname, "500600700", "2031-05-06");
		// Login codes are ten capital letters or digits.
		Assert.Matches("^[A-Z0-9]{10}$", code);

		User user = Assert.Single(await db.GetUsers(surname));
		// The date stored as "2031-05-06" comes back as a DateOnly.
		Assert.Equal(("Anna", "500600700", code, new DateOnly(2031, 5, 6)), (user.Name, user.PhoneNumber, user.LoginCode, user.ExpirationDate));
		Assert.Contains(await db.GetUsers(), u => u.Id == user.Id);

		user.Name = "Ania";
		user.ExpirationDate = new DateOnly(2032, 1, 2);
		await db.EditUser(user);
		User edited = Assert.Single(await db.GetUsers(surname));
		// Editing leaves the login code as it was.
		Assert.Equal(("Ania", new DateOnly(2032, 1, 2), code), (edited.Name, edited.ExpirationDate, edited.LoginCode));

		await db.DeleteUser(user.Id);
		Assert.Empty(await db.GetUsers(surname));
	}

	[Fact]
	public async Task FailedUserCommandsThrowAndLeaveTheDataBaseUsable()
	{
		await Connected();
		// An empty surname is refused with an Exception of exactly that type. The impossible date
		// of 30 February and a null name are refused as MySqlException.
		await Assert.ThrowsAsync<Exception>(() => db.AddUser("Jan", "", "1", "2030-01-01"));
		Assert.False(db.IsBusy);

		string surname = Unique("Nowicka");
		await Assert.ThrowsAsync<MySqlConnector.MySqlException>(() => db.AddUser("Ola", surname, "1", "2031-02-30"));
		Assert.False(db.IsBusy);
		// The same user with a valid date is then stored, and Single below shows the failed insert
		// left no row.
		await db.AddUser("Ola", surname, "1", "2031-02-28");
		User user = Assert.Single(await db.GetUsers(surname));
		user.Name = null;
		await Assert.ThrowsAsync<MySqlConnector.MySqlException>(() => db.EditUser(user));
		Assert.False(db.IsBusy);
		// The failed edit leaves the stored name as it was.
		Assert.Equal("Ola", Assert.Single(await db.GetUsers(surname)).Name);
	}

	[Fact]
	public async Task AddsSectionsOnceAndRenamesThemWithTheirChapters()
	{
		await Connected();
		string section = Unique("Fizyka"), renamed = Unique("Chemia"), chapter = Unique("Ruch");
		await db.AddSection(section);
		// Adding the same name twice leaves one row, which Single checks.
		await db.AddSection(section);
		int id = Assert.Single(await db.GetSections(), s => s.Value == section).Key;
		await db.AddChapter(chapter, section, 5, 60);

		// EditSection takes the new name, the old name and the id, and the section's chapters move
		// to the new name.
		await db.EditSection(renamed, section, id);

		var sections = await db.GetSections();
		Assert.Equal(renamed, sections[id]);
		Assert.DoesNotContain(section, sections.Values);
		Assert.Empty(await db.GetChaptersName(section));
		Assert.Equal([chapter], await db.GetChaptersName(renamed));
	}

	[Fact]
	public async Task DeletingASectionTakesItsChaptersTopicsAndQuestions()
	{
		await Connected();
		string section = Unique("Historia"), chapter = Unique("Rzym");
		await db.AddSection(section);
		await db.AddChapter(chapter, section, 0, 50);
		await db.AddTopic("Cesarze", 1, chapter);
		await db.AddQuestion(NewQuestion("Pierwszy cesarz?", chapter, new Topic("Cesarze", 1, chapter), "1"));
		int id = (await db.GetSections()).Single(s => s.Value == section).Key;

		// DeleteSection takes both the id and the name.
		await db.DeleteSection(id, section);

		Assert.DoesNotContain(section, (await db.GetSections()).Values);
		Assert.DoesNotContain(chapter, await db.GetChaptersName());
		Assert.Empty(await db.GetTopicInChapter(chapter));
		// Questions are read only with their chapter: one of the same name, made anew, has none.
		await db.AddChapter(chapter, section, 0, 50);
		Assert.Empty((await db.GetChapter(chapter)).Questions);
	}

	[Fact]
	public async Task AddsChaptersOnceAndRenamesThemInTopicsAndQuestions()
	{
		await Connected();
		string section = Unique("Biologia"), chapter = Unique("Komórka"), renamed = Unique("Tkanki");
		await db.AddChapter(chapter, section, 3, 40);
		// The second AddChapter with the same name changes nothing: the time 3 and threshold 40 of
		// the first remain.
		await db.AddChapter(chapter, section, 9, 90);
		await db.AddTopic("Budowa", 1, chapter);
		await db.AddQuestion(NewQuestion("Jądro?", chapter, new Topic("Budowa", 1, chapter), "2"));
		Assert.Equal([chapter], await db.GetChaptersName(section));
		Assert.Contains(chapter, await db.GetChaptersName());

		// EditChapter takes the new name, then the old one, and the topics and questions follow
		// it.
		await db.EditChapter(renamed, chapter);

		Assert.Equal([renamed], await db.GetChaptersName(section));
		Chapter loaded = await db.GetChapter(renamed);
		Assert.Equal((3, 40), (loaded.TimeForAnswer, loaded.PassTreshold));
		Assert.Equal(renamed, Assert.Single(loaded.TopicsConfig).ChapterName);
		Assert.Equal(renamed, Assert.Single(loaded.Questions).ParentChapter);

		await db.DeleteChapter(renamed);
		Assert.Empty(await db.GetChaptersName(section));
		Assert.Empty(await db.GetTopicInChapter(renamed));
	}

	[Fact]
	public async Task AddsTopicsOnceAndRenamesOrDeletesThemWithTheirQuestions()
	{
		await Connected();
		string chapter = Unique("Geometria");
		await db.AddChapter(chapter, Unique("Matematyka"), 0, 50);
		await db.AddTopic("Kąty", 2, chapter);
		// A second topic of the same name in the chapter is ignored, so its count stays 2.
		await db.AddTopic("Kąty", 5, chapter);
		Topic topic = Assert.Single(await db.GetTopicInChapter(chapter));
		Assert.Equal(("Kąty", 2, chapter), (topic.TopicName, topic.NumOfQuestions, topic.ChapterName));
		await db.AddQuestion(NewQuestion("Kąt prosty?", chapter, topic, "4"));

		// A topic of the same name in another chapter keeps its questions.
		string other = Unique("Algebra");
		await db.AddChapter(other, Unique("Matematyka"), 0, 50);
		await db.AddTopic("Kąty", 1, other);
		await db.AddQuestion(NewQuestion("Kąt półpełny?", other, new Topic("Kąty", 1, other), "1"));

		string renamed = Unique("Trójkąty");
		// EditTopic takes the new name, old name, new count, id and chapter, and only this
		// chapter's questions move to the new name.
		await db.EditTopic(renamed, "Kąty", 3, topic.ID, chapter);
		Chapter loaded = await db.GetChapter(chapter);
		Assert.Equal((renamed, 3), (loaded.TopicsConfig[0].TopicName, loaded.TopicsConfig[0].NumOfQuestions));
		Assert.Equal(renamed, Assert.Single(loaded.Questions).QuestionTopic.TopicName);
		Assert.Equal("Kąty", Assert.Single((await db.GetChapter(other)).Questions).QuestionTopic.TopicName);

		// Deleting the topic takes its questions in this chapter only.
		await db.DeleteTopic(renamed, topic.ID);
		loaded = await db.GetChapter(chapter);
		Assert.Empty(loaded.TopicsConfig);
		Assert.Empty(loaded.Questions);
		await db.AddTopic("Kąty", 1, chapter);
		// Deleting a topic named like the other chapter's still leaves that chapter's question.
		await db.DeleteTopic("Kąty", Assert.Single(await db.GetTopicInChapter(chapter)).ID);
		Assert.Single((await db.GetChapter(other)).Questions);
	}

	[Fact]
	public async Task LoadsAChapterWithItsQuestionsAndCorrectAnswers()
	{
		await Connected();
		string section = Unique("Polski"), chapter = Unique("Ortografia");
		await db.AddSection(section);
		await db.AddChapter(chapter, section, 15, 70);
		await db.AddTopic("Ó czy u", 2, chapter);
		Topic topic = new("Ó czy u", 2, chapter);
		Question withPhoto = NewQuestion("Które poprawne?", chapter, topic, "24");
		withPhoto.PhotoBytes = [1, 2, 3];
		await db.AddQuestion(withPhoto);
		await db.AddQuestion(NewQuestion("Góra?", chapter, topic, "1"));

		// A name with no chapter gives the same empty Chapter as an empty name.
		Assert.Null((await db.GetChapter(Unique("Brak"))).Name);
		// The empty result leaves the instance not busy.
		Assert.False(db.IsBusy);
		Chapter loaded = await db.GetChapter(chapter);

		Assert.Equal((chapter, section, 15, 70), (loaded.Name, loaded.ParentSectionName, loaded.TimeForAnswer, loaded.PassTreshold));
		Assert.Equal(2, Assert.Single(loaded.TopicsConfig).NumOfQuestions);
		Question first = loaded.Questions.Single(q => q.QuestionText == "Które poprawne?");
		// The correct string "24" is read back as answers 2 then 4.
		Assert.Equal(new byte[] { 2, 4 }, first.CorrectAnswers);
		Assert.Equal(new byte[] { 1, 2, 3 }, first.PhotoBytes);
		// Answers are keyed by their number from 1, so key 3 is the third answer.
		Assert.Equal("Które poprawne? 3", first.Answers[3].AnswerText);
		Assert.Equal("Ó czy u", first.QuestionTopic.TopicName);
		Assert.Equal(new byte[] { 1 }, loaded.Questions.Single(q => q.QuestionText == "Góra?").CorrectAnswers);
	}

	[Fact]
	public async Task EditsAndDeletesQuestions()
	{
		await Connected();
		string chapter = Unique("Muzyka");
		await db.AddChapter(chapter, Unique("Sztuka"), 0, 50);
		Topic topic = new("Nuty", 1, chapter);
		await db.AddTopic("Nuty", 1, chapter);
		await db.AddQuestion(NewQuestion("Ile linii?", chapter, topic, "3"));
		Question question = Assert.Single((await db.GetChapter(chapter)).Questions);

		Question edited = NewQuestion("Ile linii ma pięciolinia?", chapter, topic, "13");
		// EditQuestion finds the row by the ID copied from the stored question.
		edited.ID = question.ID;
		await db.EditQuestion(edited);
		question = Assert.Single((await db.GetChapter(chapter)).Questions);
		Assert.Equal("Ile linii ma pięciolinia?", question.QuestionText);
		// The new correct string "13" replaces the old "3".
		Assert.Equal(new byte[] { 1, 3 }, question.CorrectAnswers);

		await db.DeleteQuestion(question.ID);
		Assert.Empty((await db.GetChapter(chapter)).Questions);
	}
}
